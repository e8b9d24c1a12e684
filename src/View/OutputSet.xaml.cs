/*
 * A dialog that edits the output settings kept in static members of MainWindow: the save folder,
 * the video format, the photo format and the resolution. Window_Loaded copies the current values
 * into the controls and writes each Resolution in MainWindow.FBL as "width X height". SaveClick
 * reads the controls back, lower-cases the format names and splits the resolution text on 'X' to
 * build a new Resolution. Closing or cancelling writes nothing, because only SaveClick changes
 * MainWindow.
 */
using System;
using System.Windows;

namespace CameraShooting.View
{
    /// <summary>
    /// OutputSet.xaml 的交互逻辑
    /// </summary>
    public partial class OutputSet : Window
    {
        public OutputSet()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender,System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancleClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OpenDir(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            // The save dialog works as a folder picker: the folder of the chosen name is taken.
            dialog.FileName = "-";
                         
            // When the dialog is cancelled, the text box keeps the folder it already shows.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // Only the folder part of the chosen path is kept, so whatever file name the user
            // accepts or types is dropped.
            txtDir.Text = System.IO.Path.GetDirectoryName(dialog.FileName);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtDir.Text = MainWindow.VideoDir;
            // The format names are upper-cased for display, and SaveClick lower-cases them again
            // before storing.
            cobFormat.Text = MainWindow.VideoFormat.ToUpper();
            cobPhotoFormat.Text = MainWindow.PhotoFormat.ToUpper();

            //初始化分辨率组合框
            foreach (DataModel.Resolution fblu in MainWindow.FBL)
            {
                // This "{0} X {1}" layout must match the split on 'X' in SaveClick, or saving
                // could not parse the text back.
                cobFBL.Items.Add(string.Format("{0} X {1}", fblu.Width, fblu.Height));
            }
            if (MainWindow.CurFBL!=null)
            {
                cobFBL.Text = string.Format("{0} X {1}",MainWindow.CurFBL.Width,MainWindow.CurFBL.Height);
            }
        }

        private void SaveClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // With an empty folder box the message is shown, the dialog stays open and no setting
            // is changed.
            if (string.IsNullOrEmpty(txtDir.Text))
            {
                MessageBox.Show("尚未指定存放目录");
                return;
            }
            MainWindow.VideoDir = txtDir.Text.Trim();
            MainWindow.VideoFormat = (cobFormat.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString().ToLower();
            MainWindow.PhotoFormat = (cobPhotoFormat.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString().ToLower();
            // An empty resolution box leaves MainWindow.CurFBL unchanged.
            if (!string.IsNullOrEmpty(cobFBL.Text))
            {
                // Example: "1280 X 720" splits into "1280 " and " 720", which are trimmed and
                // parsed to Width 1280 and Height 720; only an upper-case 'X' separates the parts.
                string[] parts = cobFBL.Text.Trim().Split(new char[]{'X'},StringSplitOptions.RemoveEmptyEntries);
                MainWindow.CurFBL = new DataModel.Resolution() { Width=int.Parse(parts[0].Trim()),Height=int.Parse(parts[1].Trim())};
            }
            this.Close();
        }
    }
}
