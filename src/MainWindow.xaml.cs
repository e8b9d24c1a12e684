/*
 * Runs a camera window that previews, records and snapshots video through DirectShow filter
 * graphs. Window_Loaded fills static fields with the video inputs, the audio inputs and an MJPEG
 * compressor, then starts a preview graph. Each start path binds the device filter, builds a fresh
 * graph, wires the filters, parents the renderer window to videoPanel and runs the graph. CurState
 * moves between Empty, Preview and Video, and each switch first tears down the running graph with
 * CloseInterfaces before a new graph is built. A snapshot arms the sample grabber callback, which
 * copies one RGB24 frame on the streaming thread and hands it to GrabPicture on the UI thread for
 * saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using CameraShooting.View;
using DShowNET;
using DShowNET.Device;


namespace CameraShooting
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, ISampleGrabberCB
    {
        /// <summary>
        /// These are read when output paths are built. VideoFormat is the recording file extension.
        /// PhotoFormat sets the snapshot extension and, for "bmp" or "png", the encoder; any other
        /// value is saved as JPEG. VideoDir is the folder for both recordings and snapshots.
        /// </summary>
        public static string VideoFormat = "avi";
        public static string PhotoFormat = "jpg";
        public static string VideoDir = @"C:\";

        /// <summary>
        /// Video input devices keyed by friendly name, filled in Window_Loaded; SXT is set to the
        /// first entry.
        /// </summary>
        public static Dictionary<string, DsDevice> devicesSXT = new Dictionary<string, DsDevice>();
        /// <summary>
        /// Audio input devices keyed by friendly name; MKF is set to the first entry and, when set,
        /// adds an audio stream to recordings.
        /// </summary>
        public static Dictionary<string, DsDevice> devicesMKF = new Dictionary<string, DsDevice>();       
        /// <summary>
        /// Distinct width/height pairs reported by the current camera, rebuilt by
        /// GetCaptureSupportSize every time a preview starts.
        /// </summary>
        public static List<DataModel.Resolution> FBL = new List<DataModel.Resolution>();
         
        /// <summary>
        /// Empty when no graph runs, Preview while the preview graph runs, Video while recording;
        /// the handlers check it before they build or tear down a graph.
        /// </summary>
        private State CurState;
        /// <summary>
        /// Requested frame size. When it is null, both graphs keep the device's default format and
        /// ResizeWindow leaves the window size alone.
        /// </summary>
        public static DataModel.Resolution CurFBL;
        /// <summary>
        /// Ticks once a second while recording to update the elapsed-time label.
        /// </summary>
        DispatcherTimer Timer = new DispatcherTimer();

        /// <summary>
        /// Seconds recorded so far; it is reset to zero whenever recording stops or the graph is
        /// torn down by a settings dialog.
        /// </summary>
        private static int CountTime = 0;

        /// <summary>
        /// SXT supplies the camera moniker for every graph; MKF and BMQ are optional and add audio
        /// and compression to recordings when not null. All three are disposed when the window
        /// closes.
        /// </summary>
        public static DsDevice SXT { get; set; }
        public static DsDevice MKF { get; set; }
        public static DsDevice BMQ { get; set; }


        ///////////////////////////////////////////////////////////////////////////
        private IBaseFilter capFilter = null;
        /// <summary>
        /// GetInterfaces rebuilds these for every preview or recording, and CloseInterfaces
        /// releases them. mediaCtrl, videoWin and mediaEvt are further interfaces of the same graph
        /// object as graphBuilder.
        /// </summary>
        private IGraphBuilder graphBuilder = null;
        private ICaptureGraphBuilder2 capGraph = null;
        private IVideoWindow videoWin = null;
        private IMediaControl mediaCtrl = null;
        private IMediaEventEx mediaEvt = null;
        // Manual registration: http://msdn.microsoft.com/en-us/library/windows/desktop/dd407292%28v=vs.85%29.aspx
        // Auto registration:   http://msdn.microsoft.com/en-us/library/windows/desktop/dd375454%28v=vs.85%29.aspx
        private const int WM_GRAPHNOTIFY = 0x8000 + 1;

        // Private constants
        private const int WS_CHILD = 0x40000000;
        /// <summary>
        /// Combined with WS_CHILD in SetupVideoWindow, so the renderer window lives inside
        /// videoPanel and does not paint over its child or sibling windows.
        /// </summary>
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;

        //////////////抓图////////////////////////////
        private ISampleGrabber sampGrabber = null;
        /// <summary>
        /// Format of the grabber's connected pin, read once the preview graph connects. MakePhoto
        /// takes the image size from it and GrabPicture the frame width and height.
        /// </summary>
        private VideoInfoHeader videoInfoHeader;
        /// <summary>
        /// Same COM object as sampGrabber, seen as a filter so it can be added to the graph; it is
        /// not released on its own.
        /// </summary>
        private IBaseFilter baseGrabFlt = null;
        private int bufferedSize = 0;
        /// <summary>
        /// Holds one snapshot frame. It is allocated on request with slack beyond the reported
        /// image size and set back to null after each save, so the next request allocates again.
        /// </summary>
        private byte[] savedArray;
        //////////////////////////////////////////////


        //////////////////编码器///////////////////////
        private IBaseFilter capCompress = null;
        /////////////////////////////////////////////


        private IBaseFilter capAudio = null;

        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Builds a name from local time as 4+2+2+2+2+2+3 = 17 digits, year first down to
        /// milliseconds, so the names sort in time order. Two files saved in the same millisecond
        /// get the same name.
        /// </summary>
        internal static string GetFileNameByDate()
        {
            DateTime dt = DateTime.Now;
            // The fields are zero-padded to fixed widths and joined without separators.
            return string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D3}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Stretched across the WinForms video panel as its background image.
            System.Drawing.Bitmap skin = Properties.Resources.Cover;
            if (skin != null)
            {
                this.videoPanel.BackgroundImage = skin;
                this.videoPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            }

            ArrayList capdevices, ComprDevices, Audiodevices;
            // Each category is added only when GetDevicesOfCat reports success; otherwise its
            // dictionary stays empty.
            if (DsDev.GetDevicesOfCat(FilterCategory.VideoInputDevice, out capdevices))
            {
                for (int i = 0; i < capdevices.Count; i++)
                {
                    DsDevice dev1 = capdevices[i] as DsDevice;
                    // Of two devices that share a friendly name only the first is listed, the one
                    // that PropertySet also finds by name. The static dictionaries are never
                    // cleared, so this method assumes a single load.
                    if (!devicesSXT.ContainsKey(dev1.Name))
                        devicesSXT.Add(dev1.Name, dev1);                  
                }
            } 
            if (DsDev.GetDevicesOfCat(FilterCategory.AudioInputDevice, out Audiodevices))
            {
                for (int i = 0; i < Audiodevices.Count; i++)
                {
                    DsDevice dev1 = Audiodevices[i] as DsDevice;
                    if (!devicesMKF.ContainsKey(dev1.Name))
                        devicesMKF.Add(dev1.Name, dev1);
                }
            }
            if (DsDev.GetDevicesOfCat(FilterCategory.VideoCompressorCategory, out ComprDevices))
            {
                for (int i = 0; i < ComprDevices.Count; i++)
                {
                    // The device name is lowercased before the comparison, so any capitalization
                    // of "mjpeg compressor" matches; only the first match is kept.
                    if ((ComprDevices[i] as DsDevice).Name.ToLower()=="mjpeg compressor")
                    {
                        BMQ = ComprDevices[i] as DsDevice;
                        break;
                    }                   
                }
            }
            // The defaults are the first entries of each dictionary, in enumeration order.
            if (devicesSXT.Count > 0)
            {
                MainWindow.SXT = devicesSXT.Values.First();
            }
            if (devicesMKF.Count > 0)
            {
                MainWindow.MKF = devicesMKF.Values.First();
            }
            if (SXT != null)
            {
                // Preview starts only from Empty. If StartupPreview fails, the state stays Empty
                // and YuLan can retry.
                if (this.CurState != State.Empty)
                {
                    return;
                }
                if (StartupPreview(SXT.Mon))
                {
                    this.CurState = State.Preview;
                }
            }
            // The Tick handler is attached only here, so this method must run only once per window
            // or each second would be counted more than once.
            this.Timer.Interval = new TimeSpan(0, 0, 1);
            this.Timer.Tick += new EventHandler(this.Timer_Tick);

        }

        void Timer_Tick(object sender, EventArgs e)
        {                      
            // Example: CountTime 3725 gives hour 1, min (3725 - 3600) / 60 = 2 and sec 3725 - 3600
            // - 120 = 5, shown as 01:02:05. PadLeft only pads, so 100 hours or more shows three
            // digits.
            CountTime++;
            int hour = CountTime / 3600;
            int min = (CountTime - hour * 3600) / 60;
            int sec = CountTime - hour * 3600 - min*60;
            this.txtDesc.Text = string.Format("正在录像 {0}:{1}:{2}", hour.ToString().PadLeft(2,'0'), min.ToString().PadLeft(2, '0'), sec.ToString().PadLeft(2, '0'));
                      
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left button is down, which this handler
            // guarantees, and it lets the user drag the window from anywhere on it.
            this.DragMove();
        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 最大化/还原窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxWindow(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
            if (this.menuH.Visibility == System.Windows.Visibility.Visible)
            {
                // 290 + 207 + 10 = 507, the same menu width used in ResizeWindow. Width keeps the
                // restore size while maximized, when the window spans the primary screen.
                double width = this.WindowState == WindowState.Maximized ? SystemParameters.PrimaryScreenWidth : this.Width;
                this.menuItemPhoto.Margin = new Thickness(width - 290 - 207 - 10, 0, 0, 0);
            }

        }

        private void MinWindow(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 属性设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PropertySet(object sender, RoutedEventArgs e)
        {
            // Shown modally without stopping the graph, unlike OutPutSet and SelectDevice, which
            // tear the graph down first.
            PropertySet set = new PropertySet();
            set.ShowDialog();

        }

        /// <summary>
        /// 输出分辨率设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OutPutSet(object sender, RoutedEventArgs e)
        {
            // The graph is torn down and the recording state reset before the dialog opens, which
            // ends any recording in progress. Whatever CurFBL holds after the dialog closes is
            // applied when the window is resized and the preview graph is rebuilt below.
            CloseInterfaces();
            txtDesc.Visibility = System.Windows.Visibility.Hidden;
            Timer.Stop();
            CountTime = 0;
            txtDesc.Text = "正在录像 00:00:00";
            CurState = State.Empty;
            OutputSet set = new OutputSet();
            set.ShowDialog();
            if (SXT != null)
            {
                ResizeWindow();
                if (StartupPreview(SXT.Mon))
                {
                    CurState = State.Preview;
                }
            }
            
        }

        /// <summary>
        /// Example: a 640x480 CurFBL on a larger screen gives a 640 by 560 window, 80 pixels taller
        /// than the frame. Because 640 &gt;= 507, the horizontal menu shows and menuItemPhoto is
        /// pushed right by 640 - 507 = 133. A 320x240 frame shows the vertical menu instead.
        /// </summary>
        private void ResizeWindow()
        {
            if (CurFBL != null)
            {
                this.Width = CurFBL.Width > SystemParameters.PrimaryScreenWidth ? SystemParameters.PrimaryScreenWidth : CurFBL.Width;          
                this.Height = (CurFBL.Height + 80) > SystemParameters.PrimaryScreenHeight ? SystemParameters.PrimaryScreenHeight : (CurFBL.Height + 80);
                int menuWidth = 507;

                // The menu choice compares the frame width, while the margin below uses the window
                // width, which may have been clamped to the screen.
                if (CurFBL.Width < menuWidth)
                {
                    this.menuH.Visibility = System.Windows.Visibility.Hidden;
                    this.menuV.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.menuH.Visibility = System.Windows.Visibility.Visible;
                    this.menuV.Visibility = System.Windows.Visibility.Hidden;
                    this.menuItemPhoto.Margin = new Thickness(this.Width - menuWidth, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// 视频修修
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void XiuXiuClick(object sender, RoutedEventArgs e)
        {
            Show show = new Show();
            show.ShowDialog();
        }

        /// <summary>
        /// 选择视频设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectDevice(object sender, RoutedEventArgs e)
        {
            // Same teardown as OutPutSet, but the window is not resized afterwards.
            CloseInterfaces();
            txtDesc.Visibility = System.Windows.Visibility.Hidden;
            Timer.Stop();
            CountTime = 0;
            txtDesc.Text = "正在录像 00:00:00";
            CurState = State.Empty;

            Device selectDevice = new Device();
            selectDevice.ShowDialog();
            if (SXT != null)
            {
                // SXT is read after the dialog closes, so preview starts on whichever device it
                // then holds.
                if (StartupPreview(SXT.Mon))
                {
                    CurState = State.Preview;
                }
            }

        }

        /// <summary>
        /// Creates the filter graph, the capture graph builder and the sample grabber. On any
        /// failure it shows a message and returns false, and objects created before the failure
        /// stay in their fields until CloseInterfaces. comObj is cleared right after each cast, so
        /// the finally block releases only an object whose cast failed.
        /// </summary>
        private bool GetInterfaces()
        {
            object comObj = null;

            try
            {

                Type comType = Type.GetTypeFromCLSID(Clsid.FilterGraph);
                if (comType == null)
                    throw new NotImplementedException(@"DirectShow FilterGraph not installed/registered!");
                comObj = Activator.CreateInstance(comType);
                graphBuilder = (IGraphBuilder)comObj; comObj = null;

                Guid clsid = Clsid.CaptureGraphBuilder2;
                Guid riid = typeof(ICaptureGraphBuilder2).GUID;
                comObj = DsBugWO.CreateDsInstance(ref clsid, ref riid);
                capGraph = (ICaptureGraphBuilder2)comObj; comObj = null;

                comType = Type.GetTypeFromCLSID(Clsid.SampleGrabber);
                if (comType == null)
                    throw new NotImplementedException(@"DirectShow SampleGrabber not installed/registered!");
                comObj = Activator.CreateInstance(comType);
                sampGrabber = (ISampleGrabber)comObj; comObj = null;

                // Niceties
                mediaCtrl = (IMediaControl)graphBuilder;
                // Like mediaCtrl, these casts ask the existing graph object for more interfaces
                // and create no new objects.
                videoWin = (IVideoWindow)graphBuilder;
                mediaEvt = (IMediaEventEx)graphBuilder;
                baseGrabFlt = (IBaseFilter)sampGrabber;
                return true;

            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not get interfaces\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
            finally
            {
                if (comObj != null)
                { Marshal.ReleaseComObject(comObj); comObj = null; }
            }
        }


        /// <summary>
        /// Teardown order: stop the graph, detach event notification, hide the renderer window and
        /// clear its owner, then release the COM objects. Every field is nulled so the next start
        /// builds a fresh graph. Exceptions are swallowed, so the method always returns.
        /// </summary>
        private void CloseInterfaces()
        {
            try
            {
                if (mediaCtrl != null)
                {
                    int hr = mediaCtrl.Stop();
                    mediaCtrl = null;
                }
                if (mediaEvt != null)
                {
                    int hr = mediaEvt.SetNotifyWindow(IntPtr.Zero, WM_GRAPHNOTIFY, IntPtr.Zero);
                    mediaEvt = null;
                }
                if (videoWin != null)
                {
                    int hr = videoWin.put_Visible(DsHlp.OAFALSE);
                    hr = videoWin.put_Owner(IntPtr.Zero);
                    videoWin = null;
                }
                // Release DirectShow interfaces
                if (capGraph != null)
                    Marshal.ReleaseComObject(capGraph); capGraph = null;

                // Each release and its null assignment share a line. Only the release depends on
                // the if, so the field is nulled either way.
                if (graphBuilder != null)
                    Marshal.ReleaseComObject(graphBuilder); graphBuilder = null;


                if (capFilter != null)
                    Marshal.ReleaseComObject(capFilter); capFilter = null;

                // Cleared without a release because it is the same object as sampGrabber, which is
                // released next.
                baseGrabFlt = null;
                if (sampGrabber != null)
                    Marshal.ReleaseComObject(sampGrabber); sampGrabber = null;

                if (capCompress != null)
                    Marshal.ReleaseComObject(capCompress); capCompress = null;

                if (capAudio != null)
                    Marshal.ReleaseComObject(capAudio); capAudio = null;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Binds the camera moniker to its filter object. On success capFilter holds the reference,
        /// which CloseInterfaces releases; on failure a message is shown and false returned. The
        /// compressor and audio methods below follow the same pattern for capCompress and capAudio.
        /// </summary>
        private bool CreateCaptureDevice(UCOMIMoniker mon)
        {
            object capObj = null;

            try
            {
                Guid gbf = typeof(IBaseFilter).GUID;
                mon.BindToObject(null, null, ref gbf, out capObj);
                capFilter = (IBaseFilter)capObj; capObj = null;
                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not create capture device\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
            finally
            {
                if (capObj != null)
                    Marshal.ReleaseComObject(capObj);
                capObj = null;
            }
        }

        private bool CreateCompressDevice(UCOMIMoniker mon)
        {
            object capObj = null;

            try
            {
                Guid gbf = typeof(IBaseFilter).GUID;
                mon.BindToObject(null, null, ref gbf, out capObj);
                capCompress = (IBaseFilter)capObj; capObj = null;
                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not create capture device\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
            finally
            {
                if (capObj != null)
                    Marshal.ReleaseComObject(capObj);
                capObj = null;
            }
        }
        private bool CreateAudioDevice(UCOMIMoniker mon)
        {
            object capObj = null;

            try
            {
                Guid gbf = typeof(IBaseFilter).GUID;
                mon.BindToObject(null, null, ref gbf, out capObj);
                capAudio = (IBaseFilter)capObj; capObj = null;
                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not create capture device\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
            finally
            {
                if (capObj != null)
                    Marshal.ReleaseComObject(capObj);
                capObj = null;
            }
        }

        /// <summary>
        /// Builds the preview graph. It adds the camera, applies the CurFBL format and inserts an
        /// RGB24 grabber. It then renders the preview pin to a default renderer and the capture pin
        /// into the grabber, and finally reads the negotiated format. The format must be set before
        /// RenderStream connects the pins, and the grabber's media type before the grabber is
        /// connected.
        /// </summary>
        private bool SetupGraphPreview()
        {
            int hr;

            try
            {
                hr = capGraph.SetFiltergraph(graphBuilder);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Add the video device
                hr = graphBuilder.AddFilter(capFilter, "Ds.NET Video Capture Device");
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // The first capability whose width and height equal CurFBL is applied. If none
                // matches, the device keeps its default format.
                if (CurFBL != null)
                {
                    object o;
                    hr = capGraph.FindInterface(PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMStreamConfig).GUID, out o);
                    var amsc = o as DirectShowLib.IAMStreamConfig;
                    int count, size;
                    hr = amsc.GetNumberOfCapabilities(out count, out size);
                    // The size from GetNumberOfCapabilities is the byte size of the caps structure
                    // that GetStreamCaps fills; one buffer is reused for every index and freed
                    // after the loop.
                    IntPtr _ptrUser = Marshal.AllocHGlobal(size);
                    for (int i = 0; i < count; i++)
                    {
                        DirectShowLib.AMMediaType media;
                        hr = amsc.GetStreamCaps(i, out media, _ptrUser);
                        // Only indexes for which GetStreamCaps returns 0 (S_OK) are compared.
                        if (hr == 0)
                        {
                            DShowNET.VideoInfoHeader v = new DShowNET.VideoInfoHeader();
                            Marshal.PtrToStructure(media.formatPtr, v);
                            if (v.BmiHeader.Width == CurFBL.Width && v.BmiHeader.Height == CurFBL.Height)
                            {
                                hr = amsc.SetFormat(media);
                                DirectShowLib.DsUtils.FreeAMMediaType(media);
                                break;
                            }
                            DirectShowLib.DsUtils.FreeAMMediaType(media);
                        }
                    }
                    Marshal.FreeHGlobal(_ptrUser);
                }

                // ----- Grabber -------

                AMMediaType mtGrab = new AMMediaType();
                // Only the major type, subtype and format type are set, so the grabber accepts
                // RGB24 video of any size; GrabPicture relies on the 3 bytes per pixel this gives.
                mtGrab.majorType = MediaType.Video;
                mtGrab.subType = MediaSubType.RGB24;
                mtGrab.formatType = FormatType.VideoInfo;
                hr = sampGrabber.SetMediaType(mtGrab);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                hr = graphBuilder.AddFilter(baseGrabFlt, "Ds.NET Grabber");
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);
              
                Guid cat = PinCategory.Preview;
                Guid med = MediaType.Video;

                // With no sink given, the preview pin is connected to a default video renderer,
                // whose window videoWin controls.
                hr = capGraph.RenderStream(ref cat, ref med, capFilter, null, null);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                cat = PinCategory.Capture;
                med = MediaType.Video;

                // The capture pin feeds the grabber, which snapshots read from; nothing is given
                // downstream of it.
                hr = capGraph.RenderStream(ref cat, ref med, capFilter, null, baseGrabFlt);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                mtGrab = new AMMediaType();
                // The connected type gives the frame size after negotiation, which differs from
                // CurFBL when no capability matched.
                hr = sampGrabber.GetConnectedMediaType(mtGrab);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);
                if ((mtGrab.formatType != FormatType.VideoInfo) || (mtGrab.formatPtr == IntPtr.Zero))
                    throw new NotSupportedException("Unknown Grabber Media Format");

                videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mtGrab.formatPtr, typeof(VideoInfoHeader));
                // The format block is freed once it has been copied into videoInfoHeader.
                Marshal.FreeCoTaskMem(mtGrab.formatPtr);
                mtGrab.formatPtr = IntPtr.Zero;

                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not setup graph\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
        }

        private void videoPanel_SizeChanged(object sender, EventArgs e)
        {
            ResizeVideoWindow();
        }

        private void ResizeVideoWindow()
        {
            // Resize the video preview window to match owner window size
            if (videoWin != null)
            {
                // Position video window in client rect of owner window
                System.Drawing.Rectangle rc = videoPanel.ClientRectangle;
                // SetWindowPosition takes left, top, width and height. The client rectangle starts
                // at 0,0, so its Right and Bottom equal its width and height.
                videoWin.SetWindowPosition(0, 0, rc.Right, rc.Bottom);
            }
        }

        /// <summary>
        /// Needs a graph that already contains the renderer; owning it by videoPanel.Handle makes
        /// the video a child of the panel. Any failing call shows a message and returns false.
        /// </summary>
        private bool SetupVideoWindow()
        {
            try
            {
                // Set the video window to be a child of the main window
                int hr = videoWin.put_Owner(videoPanel.Handle);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Set video window style
                hr = videoWin.put_WindowStyle(WS_CHILD | WS_CLIPCHILDREN | WS_CLIPSIBLINGS);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Use helper function to position video window in client rect 
                // of main application window
                ResizeVideoWindow();

                // Make the video window visible, now that it is properly positioned
                hr = videoWin.put_Visible(DsHlp.OATRUE);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Graph events are posted to this WPF window's handle as WM_GRAPHNOTIFY;
                // CloseInterfaces removes this target again.
                hr = mediaEvt.SetNotifyWindow(new WindowInteropHelper(this).Handle, WM_GRAPHNOTIFY, IntPtr.Zero);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                return true;
            }

            catch (Exception ee)
            {
                MessageBox.Show("Could not setup video window\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
        }

        /// <summary>
        /// Builds the recording graph. It adds the camera, the optional compressor and the optional
        /// audio device, sets the format and creates the AVI mux and file writer. It then renders
        /// the capture pin through the compressor into the mux, the preview pin to a renderer, and
        /// audio into the same mux. StartupCapture must have created capCompress and capAudio when
        /// BMQ and MKF are set.
        /// </summary>
        private bool SetupGraphCapture( )
        {
            int hr;

            IBaseFilter muxFilter = null;
            IFileSinkFilter fileWriter = null;

            try
            {
                hr = capGraph.SetFiltergraph(graphBuilder);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Add the video device
                hr = graphBuilder.AddFilter(capFilter, "Ds.NET Video Capture Device");
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

              

                if (BMQ != null)
                {
                    hr = graphBuilder.AddFilter(capCompress, "Ds.NET Video Compressor");
                    if (hr < 0)
                        Marshal.ThrowExceptionForHR(hr);
                }

                if (MKF != null)
                {
                    hr = graphBuilder.AddFilter(capAudio, "Ds.NET Audio Device");
                    if (hr < 0)
                        Marshal.ThrowExceptionForHR(hr);
                }
               
                // This uses the same format selection as SetupGraphPreview, so preview and
                // recording pick the same capability.
                if (CurFBL != null)
                {
                    object o;
                    hr = capGraph.FindInterface(PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMStreamConfig).GUID, out o);
                    var amsc = o as DirectShowLib.IAMStreamConfig;
                    int count, size;
                    hr = amsc.GetNumberOfCapabilities(out count, out size);
                    IntPtr _ptrUser = Marshal.AllocHGlobal(size);
                    for (int i = 0; i < count; i++)
                    {
                        DirectShowLib.AMMediaType media;
                        hr = amsc.GetStreamCaps(i, out media, _ptrUser);
                        if (hr == 0)
                        {
                            DShowNET.VideoInfoHeader v = new DShowNET.VideoInfoHeader();
                            Marshal.PtrToStructure(media.formatPtr, v);
                            if (v.BmiHeader.Width == CurFBL.Width && v.BmiHeader.Height == CurFBL.Height)
                            {
                                hr = amsc.SetFormat(media);
                                DirectShowLib.DsUtils.FreeAMMediaType(media);
                                break;
                            }
                            DirectShowLib.DsUtils.FreeAMMediaType(media);
                        }

                    }
                    Marshal.FreeHGlobal(_ptrUser);
                }

                // The AVI mux plus file writer form the sink, writing into VideoDir.
                Guid sub = DShowNET.MediaSubType.Avi;

                // Example: VideoDir C:\ with a 17-digit timestamp name and VideoFormat "avi" gives
                // C:\ followed by those digits and ".avi". The container is AVI whatever extension
                // VideoFormat gives.
                string outPut = System.IO.Path.Combine(MainWindow.VideoDir, string.Format("{0}.{1}", GetFileNameByDate(), MainWindow.VideoFormat));
                hr = capGraph.SetOutputFileName(ref sub, outPut, out muxFilter, out fileWriter);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                Guid cat = PinCategory.Capture;
                Guid med = DShowNET.MediaType.Video;

                //设置视频输出
                hr = capGraph.RenderStream(ref cat, ref med, capFilter, capCompress, muxFilter);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                cat = PinCategory.Preview;
                med = MediaType.Video;
                hr = capGraph.RenderStream(ref cat, ref med, capFilter, null, null);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                //设置音频输出
                if (MKF != null)
                {
                    cat = PinCategory.Capture;
                    med = MediaType.Audio;
                    // Audio goes into the same mux, so one file holds both streams.
                    hr = capGraph.RenderStream(ref cat, ref med, capAudio, null, muxFilter);
                    if (hr < 0)
                        Marshal.ThrowExceptionForHR(hr);
                }

                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not setup graph\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
            finally
            {
                // The graph keeps its own references to the filters it contains, so these local
                // references are released once the graph is built or has failed.
                if (muxFilter != null)
                    Marshal.ReleaseComObject(muxFilter); muxFilter = null;
                if (fileWriter != null)
                    Marshal.ReleaseComObject(fileWriter); fileWriter = null;
            }
        }

        /// <summary>
        /// Binds the camera, creates the graph objects, refreshes FBL, wires the graph, attaches
        /// the window and runs it. Any failing step returns false and leaves the objects created so
        /// far in fields for the next CloseInterfaces; callers set Preview only when this returns
        /// true.
        /// </summary>
        private bool StartupPreview(UCOMIMoniker mon)
        {
            try
            {
                // Create the selected capture device
                if (!CreateCaptureDevice(mon))
                    return false;
                // Get DirectShow interfaces
                if (!GetInterfaces())
                    return false;
                // Read after the camera is bound and before its format is set, so FBL lists what
                // the newly bound device supports.
                GetCaptureSupportSize(capGraph, capFilter, FBL);
                // Connect the filters
                if (!SetupGraphPreview())
                    return false;

                // Setup the video window
                if (!SetupVideoWindow())
                    return false;

                // Start previewing video data
                int hr = mediaCtrl.Run();
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);


                return true;

            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not start video stream\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
        }

        /// <summary>
        /// The optional compressor and audio filters are bound before the graph exists because
        /// SetupGraphCapture adds them. The result of CreateAudioDevice is not checked.
        /// </summary>
        private bool StartupCapture(UCOMIMoniker mon)
        {
            try
            {
                // Create the selected capture device
                if (!CreateCaptureDevice(mon))
                    return false;

                // BMQ is set in Window_Loaded only when a compressor named "mjpeg compressor"
                // exists; without it the video is recorded uncompressed.
                if (BMQ != null && !CreateCompressDevice(BMQ.Mon))
                    return false;
                if (MainWindow.MKF != null)
                    CreateAudioDevice(MainWindow.MKF.Mon);

                // Get DirectShow interfaces
                if (!GetInterfaces())
                    return false;

                // Connect the filters
                if (!SetupGraphCapture())
                    return false;

                // Setup the video window
                if (!SetupVideoWindow())
                    return false;               
                // Start previewing video data
                int hr = mediaCtrl.Run();
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                

                return true;

            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not start video stream\r\n" + ee.Message, "DirectShow.NET");
                return false;
            }
        }

        /// <summary>
        /// 抓图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MakePhoto(object sender, RoutedEventArgs e)
        {
            // Snapshots come from the grabber in the preview graph; the recording graph has no
            // grabber, so preview is required.
            if (CurState != State.Preview)
            {
                MessageBox.Show("请在预览模式下进行抓图","温馨提示");
                return;
            }           
            if (this.sampGrabber == null)
                return;

            if (this.savedArray == null)
            {
                int size = this.videoInfoHeader.BmiHeader.ImageSize;
                // The reported image size must lie between 1000 and 16,000,000 bytes, or nothing
                // is armed. Example: 640x480 RGB24 is 921,600 bytes, so the buffer becomes
                // 985,600.
                if ((size < 1000) || (size > 16000000))
                    return;
                this.savedArray = new byte[size + 64000];
            }
            // Clearing captured lets BufferCB take one frame. Mode 1 routes each sample to
            // BufferCB rather than SampleCB.
            captured = false;
            sampGrabber.SetCallback(this, 1);
        }

        /// <summary>
        /// 保存抓图
        /// </summary>
        /// 
        private void GrabPicture()
        {
            // Queued by BufferCB to run on the UI thread; it disarms the callback first so no
            // further frames arrive.
            GCHandle handle = new GCHandle();
            System.Drawing.Bitmap b = null;
            try
            {
                if (this.sampGrabber == null)
                    return;
                this.sampGrabber.SetCallback(null, 0);

                int w = this.videoInfoHeader.BmiHeader.Width;
                int h = this.videoInfoHeader.BmiHeader.Height;

                // A width that is a multiple of 4 keeps the stride w*3 a multiple of 4, matching
                // DIB row padding, e.g. 640 gives 1920. Width and height must also lie between 32
                // and 4096.
                if (((w & 0x03) != 0) || (w < 32) || (w > 4096) || (h < 32) || (h > 4096))
                    return;

                int stride = w * 3;

                handle = GCHandle.Alloc(this.savedArray, GCHandleType.Pinned);
                IntPtr scan0 = handle.AddrOfPinnedObject();
                // RGB24 grabber frames are bottom-up DIBs: scan0 moves to the last row and the
                // negative stride makes Bitmap read upward, so the saved image is upright.
                scan0 += (h - 1) * stride;
                b = new System.Drawing.Bitmap(w, h, -stride,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb, scan0);

                // The Bitmap still reads the pinned array through handle; clearing the field only
                // makes the next MakePhoto allocate anew. The handle is freed in finally, after
                // the Bitmap is disposed.
                this.savedArray = null;
                string s = System.IO.Path.Combine(MainWindow.VideoDir, string.Format("{0}.{1}", GetFileNameByDate(), MainWindow.PhotoFormat));
                System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg;
                // Exact, case-sensitive comparisons; any other value keeps JPEG.
                if (MainWindow.PhotoFormat == "bmp")
                    format = System.Drawing.Imaging.ImageFormat.Bmp;
                else if (MainWindow.PhotoFormat == "png")
                    format = System.Drawing.Imaging.ImageFormat.Png;
                b.Save(s, format);

                MessageBox.Show("抓图成功,请在存放目录中查看");               
            }

            catch (Exception ee)
            {
                MessageBox.Show("Could not grab picture\r\n" + ee.Message, "DirectShow.NET");
            }
            finally
            {
                if (b != null)
                    b.Dispose();
                if (handle.IsAllocated)
                    handle.Free();
            }
        }
         /// <summary>
        /// Callback method that receives a pointer to the sample buffer
        /// </summary>
        /// <param name="SampleTime"></param>
        /// <param name="pSample"></param>
        /// <returns></returns>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            // Not called, since MakePhoto arms mode 1, which uses BufferCB.
            return 0;
        }
        /// <summary>
        /// Starts true so frames are ignored until MakePhoto clears it.
        /// </summary>
        private bool captured = true;

        /// <summary>
        /// Callback method that receives a pointer to the sample buffer
        /// 
        /// </summary>
        /// <param name="SampleTime">starting time of the sample, in seconds</param>
        /// <param name="pBuffer">pointer to the sample's data buffer, each sample contains one video frame </param>
        /// <param name="BufferLen">length of the data buffer, in bytes, if bmih.biBitCount=24 then this should be width*height*3 </param>
        /// <returns></returns>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Runs on the graph's streaming thread; the flag lets only the first frame after
            // arming through.
            if (this.captured || (this.savedArray == null))
                return 0;
            this.captured = true;
            this.bufferedSize = BufferLen;
            // The frame is copied only when the pointer is set, the length exceeds 1000 bytes and
            // it fits the buffer; GrabPicture is queued either way.
            if ((pBuffer != IntPtr.Zero) && (BufferLen > 1000) && (BufferLen <= this.savedArray.Length))
                Marshal.Copy(pBuffer, this.savedArray, 0, BufferLen);
            // BeginInvoke queues the save on the UI thread and returns at once, so the streaming
            // thread does not wait on the file write.
            this.Dispatcher.BeginInvoke(new Action(GrabPicture));
            return 0;
        }

        /// <summary>
        /// 查询摄像头支持的分辨率
        /// </summary>
        /// <param name="capGraph"></param>
        /// <param name="captureFilter"></param>
        /// <param name="fbls"></param>
        public void GetCaptureSupportSize(ICaptureGraphBuilder2 capGraph, IBaseFilter captureFilter, List<DataModel.Resolution> fbls)
        {
            // Fills fbls with the distinct sizes of the camera's capture formats. Any exception
            // ends the method silently, leaving whatever the list then holds.
            try
            {
                object _obj = null;
                capGraph.FindInterface(
                    PinCategory.Capture, MediaType.Video, captureFilter, typeof(IAMStreamConfig).GUID, out _obj);
                DirectShowLib.IAMStreamConfig videoStreamConfig = _obj as DirectShowLib.IAMStreamConfig;
                if (videoStreamConfig == null)
                {
                    return;
                }
                DirectShowLib.VideoStreamConfigCaps caps = new DirectShowLib.VideoStreamConfigCaps();
                int iCount, iSize;
                videoStreamConfig.GetNumberOfCapabilities(out iCount, out iSize);
                // The list is cleared and refilled only when the reported caps size equals the
                // VideoStreamConfigCaps structure size; otherwise it is left unchanged.
                if (Marshal.SizeOf(caps) == iSize)
                {
                    fbls.Clear();
                    for (int iFormat = 0; iFormat < iCount; iFormat++)
                    {
                        // Allocate space for streamconfig's video capabilities structure
                        IntPtr _ptrUser = Marshal.AllocCoTaskMem(Marshal.SizeOf(caps));
                        DirectShowLib.AMMediaType media;
                        videoStreamConfig.GetStreamCaps(iFormat, out media, _ptrUser);
                        // Only VideoInfo formats count. Two formats that are both 640x480 with
                        // different subtypes give one entry.
                        if (media.majorType == MediaType.Video && media.formatType == FormatType.VideoInfo)
                        {
                            Marshal.StructureToPtr(caps, _ptrUser, false);
                            VideoInfoHeader v = new VideoInfoHeader();
                            Marshal.PtrToStructure(media.formatPtr, v);
                            DataModel.Resolution t = new DataModel.Resolution() { Width = v.BmiHeader.Width, Height = v.BmiHeader.Height };
                            // Duplicates are checked against the static FBL, which is the list
                            // passed in at the only call shown.
                            if (!CheckResolutionExist(t))
                            {
                                fbls.Add(t);
                            }
                        }
                        Marshal.FreeCoTaskMem(_ptrUser);
                        DirectShowLib.DsUtils.FreeAMMediaType(media);

                    }
                }
            }
            catch
            {
                return;
            }
        }
        /// <summary>
        /// 检查分辨率是否已经存在
        /// </summary>
        /// <param name="curFbl"></param>
        /// <returns></returns>
        private bool CheckResolutionExist(DataModel.Resolution curFbl)
        {
            // Linear scan that matches on width and height alone.
            bool isExist = false;
            foreach (DataModel.Resolution fbl in FBL)
            {
                if (fbl.Width == curFbl.Width && fbl.Height == curFbl.Height)
                {
                    isExist = true;
                    break;
                }
            }
            return isExist;
        }


        /// <summary>
        /// 录像
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MakeVideo(object sender, RoutedEventArgs e)
        {

            if (SXT == null)
            {
                System.Windows.MessageBox.Show("请先选择录像设备");
                return;
            }
            // Further clicks while recording are ignored.
            if (CurState == State.Video)
                return;
            // Preview and capture use separate graphs, so the running preview graph is torn down
            // before the capture graph is built. If recording then fails to start, the state is
            // Empty and preview can be started again.
            if (CurState == State.Preview)
            {
                CloseInterfaces();
                CurState = State.Empty;
            }
            // On failure the state stays Empty and no preview runs until YuLan or another handler
            // restarts it.
            if (StartupCapture(SXT.Mon))
            {
                CurState = State.Video;              
                txtDesc.Visibility = System.Windows.Visibility.Visible;
                Timer.Start();
            }
            
        }

        /// <summary>
        /// 停止录像
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopVideo(object sender, RoutedEventArgs e)
        {
            // Only a recording can be stopped; after teardown, preview is restarted on the same
            // camera.
            if (CurState != State.Video)
                return;
            CloseInterfaces();
            txtDesc.Visibility = System.Windows.Visibility.Hidden;
            CurState = State.Empty;
            Timer.Stop();
            CountTime = 0;
            txtDesc.Text = "正在录像 00:00:00";
            if (StartupPreview(SXT.Mon))
            {
                CurState = State.Preview;
            }
        }

        /// <summary>
        /// 打开视频目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenVideoDir(object sender,RoutedEventArgs e)
        {
            // Starts Windows Explorer with the folder as its argument, opening a view of VideoDir.
            System.Diagnostics.Process.Start("explorer.exe", MainWindow.VideoDir);
        }
        
        /// <summary>
        /// 启动预览功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void YuLan(object sender,RoutedEventArgs e)
        {
            if (SXT == null)
            {
                System.Windows.MessageBox.Show("请先选择录像设备");
                return;
            }
            // Preview starts only from Empty, so it does nothing while previewing or recording.
            if (CurState != State.Empty)
            {
                return;
            }
            if (StartupPreview(SXT.Mon))
            {
                CurState = State.Preview;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The graph is released before the device objects are disposed, because its filters
            // were bound from those devices' monikers.
            this.CloseInterfaces();
            if (SXT != null)
            {
                SXT.Dispose();
                SXT = null;
            }
            if (MKF != null)
            {
                MKF.Dispose();
                MKF = null;
            }
            if (BMQ != null)
            {
                BMQ.Dispose();
                BMQ = null;
            }
        }

       
    }
}
