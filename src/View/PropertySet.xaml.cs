/*
 * A dialog that reads and writes a camera's image settings through DirectShow. Window_Loaded finds
 * the video input device whose name matches MainWindow.SXT, adds it to a new filter graph as a
 * source filter and takes IAMVideoProcAmp and IAMCameraControl from that filter. Nine video
 * properties and exposure are then each loaded into a slider, a text box and an "auto" check box,
 * and the device's default value and flag for each are kept in two dictionaries. Moving a slider
 * copies its whole-number value into the text box. Test and OK send the text box values and check
 * box states to the device, and Default sends the stored defaults back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DirectShowLib;

namespace CameraShooting.View
{
    /// <summary>
    /// PropertySet.xaml 的交互逻辑
    /// </summary>
    public partial class PropertySet : Window
    {
        /// <summary>
        /// Created in Window_Loaded to hold the capture filter, and released in Window_Closed.
        /// </summary>
        private IFilterGraph2 m_FilterGraph;
        /// <summary>
        /// The camera's source filter. cameraControl and videoProcAmp are both cast from this same
        /// object.
        /// </summary>
        private IBaseFilter capFilter;
        private IAMCameraControl cameraControl;
        private IAMVideoProcAmp videoProcAmp;
        /// <summary>
        /// InitVideoProperty adds one entry per property, holding the default value and flag from
        /// GetRange, and btnDefault sends these back. Because Dictionary.Add throws on a duplicate
        /// key, each property can be set up only once per window.
        /// </summary>
        private Dictionary<VideoProcAmpProperty, DataModel.VedioDefault> VideoDefaultValue = new Dictionary<VideoProcAmpProperty,DataModel.VedioDefault>();
        private Dictionary<CameraControlProperty, DataModel.CameraDefault> CameraDefaultValue = new Dictionary<CameraControlProperty,DataModel.CameraDefault>();
        /// <summary>
        /// Shared out targets for the Init methods. GetRange writes into them first, and Get
        /// overwrites them when the property can be adjusted, so each check box shows the current
        /// flag if the range is open and the default flag if it is fixed.
        /// </summary>
        private CameraControlFlags Cameraflag;
        private VideoProcAmpFlags Videoflag;
        public PropertySet()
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
        /// Every button closes through here: the capture filter and its graph are released so
        /// that the device is not held.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (capFilter != null)
                Marshal.ReleaseComObject(capFilter);
            if (m_FilterGraph != null)
                Marshal.ReleaseComObject(m_FilterGraph);
        }

        /// <summary>
        /// Every stored default is sent, including those for properties with a fixed range, first
        /// the video properties and then the camera ones. The window then closes.
        /// </summary>
        private void btnDefault(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (VideoProcAmpProperty vip in VideoDefaultValue.Keys)
            {
                videoProcAmp.Set(vip, VideoDefaultValue[vip].Value, VideoDefaultValue[vip].Flag);
            }
            foreach (CameraControlProperty ccp in CameraDefaultValue.Keys)
            {
                cameraControl.Set(ccp,CameraDefaultValue[ccp].Value,CameraDefaultValue[ccp].Flag);
            }
            this.Close();
        }

        private void btnOK(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each value comes from its text box; nothing is set unless every box holds an integer.
            if (!CheckValues())
                return;
            // The nine video properties are set in order, followed by exposure through the camera
            // interface.
            videoProcAmp.Set(VideoProcAmpProperty.Brightness, int.Parse(txtLD.Text.Trim()), GetVideoFlag(ckLD));
            videoProcAmp.Set(VideoProcAmpProperty.Contrast, int.Parse(txtDBD.Text.Trim()), GetVideoFlag(ckDBD));
            videoProcAmp.Set(VideoProcAmpProperty.Hue, int.Parse(txtSD.Text.Trim()), GetVideoFlag(ckSD));
            videoProcAmp.Set(VideoProcAmpProperty.Saturation, int.Parse(txtBHD.Text.Trim()), GetVideoFlag(ckBHD));
            videoProcAmp.Set(VideoProcAmpProperty.Sharpness, int.Parse(txtQXD.Text.Trim()), GetVideoFlag(ckQXD));
            videoProcAmp.Set(VideoProcAmpProperty.Gamma, int.Parse(txtJM.Text.Trim()), GetVideoFlag(ckJM));
            videoProcAmp.Set(VideoProcAmpProperty.WhiteBalance, int.Parse(txtBPH.Text.Trim()), GetVideoFlag(ckBPH));
            videoProcAmp.Set(VideoProcAmpProperty.BacklightCompensation, int.Parse(txtNGDB.Text.Trim()), GetVideoFlag(ckNGDB));
            videoProcAmp.Set(VideoProcAmpProperty.Gain, int.Parse(txtZY.Text.Trim()), GetVideoFlag(ckZY));

            cameraControl.Set(CameraControlProperty.Exposure, int.Parse(txtBG.Text.Trim()), GetCameraFlag(ckBG));
            this.Close();
        }

        private void btnCancle(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The same calls as btnOK, but the window stays open so the result can be checked and
        /// adjusted further.
        /// </summary>
        private void btnTest(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CheckValues())
                return;
            videoProcAmp.Set(VideoProcAmpProperty.Brightness, int.Parse(txtLD.Text.Trim()), GetVideoFlag(ckLD));
            videoProcAmp.Set(VideoProcAmpProperty.Contrast, int.Parse(txtDBD.Text.Trim()), GetVideoFlag(ckDBD));
            videoProcAmp.Set(VideoProcAmpProperty.Hue, int.Parse(txtSD.Text.Trim()), GetVideoFlag(ckSD));
            videoProcAmp.Set(VideoProcAmpProperty.Saturation, int.Parse(txtBHD.Text.Trim()), GetVideoFlag(ckBHD));
            videoProcAmp.Set(VideoProcAmpProperty.Sharpness, int.Parse(txtQXD.Text.Trim()), GetVideoFlag(ckQXD));
            videoProcAmp.Set(VideoProcAmpProperty.Gamma, int.Parse(txtJM.Text.Trim()), GetVideoFlag(ckJM));
            videoProcAmp.Set(VideoProcAmpProperty.WhiteBalance, int.Parse(txtBPH.Text.Trim()), GetVideoFlag(ckBPH));
            videoProcAmp.Set(VideoProcAmpProperty.BacklightCompensation, int.Parse(txtNGDB.Text.Trim()), GetVideoFlag(ckNGDB));
            videoProcAmp.Set(VideoProcAmpProperty.Gain, int.Parse(txtZY.Text.Trim()), GetVideoFlag(ckZY));
            cameraControl.Set(CameraControlProperty.Exposure, int.Parse(txtBG.Text.Trim()), GetCameraFlag(ckBG));
        }

        /// <summary>
        /// 检查每个属性值是否为整数
        /// </summary>
        private bool CheckValues()
        {
            int value;
            // The boxes are checked in this order. The first one that holds no integer, an empty
            // box included, shows a single message and stops the check.
            foreach (TextBox txt in new TextBox[] { txtLD, txtDBD, txtSD, txtBHD, txtQXD, txtJM, txtBPH, txtNGDB, txtZY, txtBG })
            {
                if (!int.TryParse(txt.Text.Trim(), out value))
                {
                    MessageBox.Show("属性值必须是整数");
                    return false;
                }
            }
            return true;
        }

        private VideoProcAmpFlags GetVideoFlag(CheckBox ck)
        {
            // Checked sends Auto, so the device adjusts the property itself. Unchecked sends
            // Manual, so the typed value is used.
            if (ck.IsChecked.Value)
            {
                return VideoProcAmpFlags.Auto;
            }
            return VideoProcAmpFlags.Manual;
        }
        private CameraControlFlags GetCameraFlag(CheckBox ck)
        {
            if (ck.IsChecked.Value)
            {
                return CameraControlFlags.Auto;
            }
            return CameraControlFlags.Manual;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DsDevice SXT = null;
            // Devices are matched by name and the loop stops at the first match, so two cameras
            // with the same name resolve to the first one listed.
            DsDevice[] Devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            for (int i = 0; i < Devices.Length; i++)
            {
                if (Devices[i].Name == MainWindow.SXT.Name)
                {
                    SXT = Devices[i]; break;
                }
            }

            // With no matching device the method returns before building a graph, leaving the
            // fields unset and the controls unfilled.
            if (SXT == null) { return;}

            m_FilterGraph = new FilterGraph() as IFilterGraph2;

            try
            {
                // ThrowExceptionForHR turns a failed HRESULT into an exception, so the catch below
                // shows its message and closes the window.
                DsError.ThrowExceptionForHR(this.m_FilterGraph.AddSourceFilterForMoniker(SXT.Mon, null, "Video input", out this.capFilter));

                //类型转换
                cameraControl = capFilter as IAMCameraControl;
                videoProcAmp = capFilter as IAMVideoProcAmp;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.Close();
                return;
            }

            InitVideoProperty(VideoProcAmpProperty.Brightness, sLD, txtLD, ckLD);
            InitVideoProperty(VideoProcAmpProperty.Contrast, sDBD, txtDBD, ckDBD);
            InitVideoProperty(VideoProcAmpProperty.Hue, sSD, txtSD, ckSD);
            InitVideoProperty(VideoProcAmpProperty.Saturation, sBHD, txtBHD, ckBHD);
            InitVideoProperty(VideoProcAmpProperty.Sharpness, sQXD, txtQXD, ckQXD);
            InitVideoProperty(VideoProcAmpProperty.Gamma, sJM, txtJM, ckJM);
            InitVideoProperty(VideoProcAmpProperty.WhiteBalance, sBPH, txtBPH, ckBPH);
            InitVideoProperty(VideoProcAmpProperty.BacklightCompensation, sNGDB, txtNGDB, ckNGDB);
            InitVideoProperty(VideoProcAmpProperty.Gain, sZY, txtZY, ckZY);

            InitCameraProperty(CameraControlProperty.Exposure, sBG, txtBG, ckBG);
        }

        private void InitVideoProperty(VideoProcAmpProperty video,Slider slider,TextBox txt,CheckBox ck)
        {
            int min, max, step, defaultValue;
            // GetRange returns the minimum, maximum, step, default and flag. The default and flag
            // are stored for btnDefault before anything else happens.
            videoProcAmp.GetRange(video, out min, out max, out step, out defaultValue, out Videoflag);
            VideoDefaultValue.Add(video, new DataModel.VedioDefault() { Flag = Videoflag, Value = defaultValue});
            // When min equals max the property cannot change: its only value is shown, the slider
            // is disabled and coloured, no handler is attached and Get is not called.
            if (min == max)
            {
                txt.Text = min.ToString();
                slider.IsEnabled = false;
                slider.Background = new SolidColorBrush(Color.FromRgb(40,89,168));
            }
            else
            {
                int CurValue;
                // Example: a brightness range of 0 to 255 with a current value of 128 gives the
                // text "128" and a slider from 0 to 255 set at 128.
                videoProcAmp.Get(video, out CurValue, out Videoflag);
                txt.Text = CurValue.ToString();

                slider.Minimum = min;
                slider.Maximum = max;
                slider.Value = CurValue;
                // The handler is attached only after Value is set, so loading does not raise
                // ValueChanged.
                slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            }
            ck.IsChecked = Videoflag == VideoProcAmpFlags.Auto;
        }

        private void InitCameraProperty(CameraControlProperty camera, Slider slider, TextBox txt, CheckBox ck)
        {
            int min, max, step, defaultValue;
            // Works the same way as InitVideoProperty, but uses the camera control interface and
            // fills CameraDefaultValue.
            cameraControl.GetRange(camera, out min, out max, out step, out defaultValue, out Cameraflag);
            CameraDefaultValue.Add(camera, new DataModel.CameraDefault() { Flag = Cameraflag, Value = defaultValue});
            if (min == max)
            {
                txt.Text = min.ToString();
                slider.IsEnabled = false;
                slider.Background = new SolidColorBrush(Color.FromRgb(40, 89, 168));
            }
            else
            {
                int CurValue;
                cameraControl.Get(camera, out CurValue, out Cameraflag);
                txt.Text = CurValue.ToString();

                slider.Minimum = min;
                slider.Maximum = max;
                slider.Value = CurValue;
                slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            }
            ck.IsChecked = Cameraflag == CameraControlFlags.Auto;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's Name chooses which text box to update. The cast to int cuts off the
            // fraction, so a slider at 127.6 writes "127".
            string name = (sender as Slider).Name;
            switch (name)
            {
                case "sLD":
                    txtLD.Text =((int)sLD.Value).ToString();
                    break;
                case "sDBD":
                    txtDBD.Text = ((int)sDBD.Value).ToString();
                    break;
                case "sSD":
                    txtSD.Text = ((int)sSD.Value).ToString();
                    break;
                case "sBHD":
                    txtBHD.Text = ((int)sBHD.Value).ToString();
                    break;
                case "sQXD":
                    txtQXD.Text = ((int)sQXD.Value).ToString();
                    break;
                case "sJM":
                    txtJM.Text = ((int)sJM.Value).ToString();
                    break;
                case "sBPH":
                    txtBPH.Text = ((int)sBPH.Value).ToString();
                    break;
                case "sNGDB":
                    txtNGDB.Text = ((int)sNGDB.Value).ToString();
                    break;
                case "sZY":
                    txtZY.Text = ((int)sZY.Value).ToString();
                    break;
                case "sBG":
                    txtBG.Text = ((int)sBG.Value).ToString();
                    break;
                // Any slider name not listed here is ignored.
                default:
                    break;
            }
        }
    }
}
