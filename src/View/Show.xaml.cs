using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CameraShooting.View
{
    /// <summary>
    /// Show.xaml 的交互逻辑
    /// </summary>
    public partial class Show : Window
    {
        public Show()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 打开录像
        /// </summary>
        private void OpenClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.InitialDirectory = MainWindow.VideoDir;
            dialog.Filter = "视频文件|*.avi;*.wmv";
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            player.Source = new Uri(dialog.FileName);
        }

        private void PlayClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (player.Source == null)
            {
                MessageBox.Show("请先打开视频");
                return;
            }
            player.Play();
        }

        private void PauseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            player.Pause();
        }

        /// <summary>
        /// 左右翻转，再点一次还原
        /// </summary>
        private void LeftRightClick(object sender, System.Windows.RoutedEventArgs e)
        {
            flip.ScaleX = -flip.ScaleX;
        }

        /// <summary>
        /// 上下翻转，再点一次还原
        /// </summary>
        private void UpDownClick(object sender, System.Windows.RoutedEventArgs e)
        {
            flip.ScaleY = -flip.ScaleY;
        }

        /// <summary>
        /// 抓图：按显示的样子（含翻转）保存到存放目录
        /// </summary>
        private void PhotoClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (player.Source == null)
            {
                MessageBox.Show("请先打开视频");
                return;
            }
            // The picture grid sits at the origin of its Border, so the bitmap holds it with no
            // offset, and with the flip of the player inside it.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)picture.ActualWidth, (int)picture.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(picture);

            try
            {
                BitmapEncoder encoder = new JpegBitmapEncoder();
                if (MainWindow.PhotoFormat == "bmp")
                    encoder = new BmpBitmapEncoder();
                else if (MainWindow.PhotoFormat == "png")
                    encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                string s = Path.Combine(MainWindow.VideoDir, string.Format("{0}.{1}", MainWindow.GetFileNameByDate(), MainWindow.PhotoFormat));
                using (FileStream stream = new FileStream(s, FileMode.Create))
                {
                    encoder.Save(stream);
                }
                MessageBox.Show("抓图成功,请在存放目录中查看");
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not grab picture\r\n" + ee.Message, "DirectShow.NET");
            }
        }
    }
}
