/*
 * A dialog for choosing the camera and microphone. It fills two combo boxes with the device names
 * in MainWindow.devicesSXT and MainWindow.devicesMKF and preselects the devices MainWindow holds
 * now. On OK it writes the chosen devices back to MainWindow.SXT and MainWindow.MKF, so all its
 * state lives in those static members of MainWindow. A camera is required, while the microphone is
 * optional.
 */
using System.Windows;

namespace CameraShooting.View
{
    /// <summary>
    /// Device.xaml 的交互逻辑
    /// </summary>
    public partial class Device : Window
    {
        public Device()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Pressing the left button anywhere on the window lets DragMove move it with the mouse.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseClick(object sender,System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            // The names added here are the dictionary keys, which OKClick later uses to fetch the
            // device again.
            foreach (string name in MainWindow.devicesSXT.Keys)
            {
                cobSXT.Items.Add(name);
            }
            if (MainWindow.SXT != null)
            {
                // The open device's name is put into Text so that its entry shows as the current
                // choice when the dialog opens.
                cobSXT.Text = MainWindow.SXT.Name;
            }
            foreach (string name in MainWindow.devicesMKF.Keys)
            {
                cobMKF.Items.Add(name);
            }
            if (MainWindow.MKF != null)
            {
                cobMKF.Text = MainWindow.MKF.Name;
            }
        }

        private void OKClick(object sender,System.Windows.RoutedEventArgs e)
        {
            // Without a camera the dialog stays open after the message and nothing is stored.
            if (cobSXT.SelectedItem == null)
            {
                MessageBox.Show("尚未选择摄像头");
                return;
            }
            string SXTName = cobSXT.SelectedItem.ToString();
            // The chosen camera is stored when none is open yet or when it differs from the open one.
            if (MainWindow.SXT == null || MainWindow.SXT.Name != SXTName)
            {
                MainWindow.SXT = MainWindow.devicesSXT[SXTName];
            }
            
            // With no microphone selected, MainWindow.MKF keeps whatever it held before.
            if (cobMKF.SelectedItem != null)
            {
                string MKFName = cobMKF.SelectedItem.ToString();
                // As with the camera, a microphone is stored when none is open yet or its name
                // differs.
                if (MainWindow.MKF==null || MainWindow.MKF.Name!=MKFName)
                {
                    MainWindow.MKF = MainWindow.devicesMKF[MKFName];
                }
            }
            this.Close();
        }
    }
}
