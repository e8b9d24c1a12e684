// Stand-in for DirectShow and its wrapper DirectShowLib: only the types and members that
// MainWindow and PropertySet use. Device enumeration finds no devices, as on a machine without
// DirectShow. On Windows the real DirectShowLib assembly takes the place of this file.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public enum VideoProcAmpProperty
    {
        Brightness,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        WhiteBalance,
        BacklightCompensation,
        Gain
    }

    public enum VideoProcAmpFlags
    {
        Auto = 1,
        Manual = 2
    }

    public enum CameraControlProperty
    {
        Exposure
    }

    public enum CameraControlFlags
    {
        Auto = 1,
        Manual = 2
    }

    public interface IBaseFilter
    {
    }

    public interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IAMVideoProcAmp
    {
        int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags);
        int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags);
        int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags);
    }

    public interface IAMCameraControl
    {
        int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags);
        int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags);
        int Get(CameraControlProperty Property, out int lValue, out CameraControlFlags Flags);
    }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid formatType;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// The VIDEO_STREAM_CONFIG_CAPS block of 128 bytes, written to memory with Marshal.StructureToPtr.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    public class VideoStreamConfigCaps
    {
    }

    public class DsUtils
    {
        /// <summary>
        /// Frees the format block of a media type.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mt)
        {
            if (mt.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mt.formatPtr);
            mt.formatPtr = IntPtr.Zero;
        }
    }

    public class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public class FilterCategory
    {
        public static readonly Guid VideoInputDevice = DShowNET.FilterCategory.VideoInputDevice;
    }

    public class DsDevice
    {
        public string Name { get; set; }
        public IMoniker Mon { get; set; }

        /// <summary>
        /// Lists the devices of a category; without DirectShow there are none.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid FilterCategory)
        {
            return new DsDevice[0];
        }
    }

    /// <summary>
    /// A filter graph; a source filter is added by binding its device moniker.
    /// </summary>
    public class FilterGraph : IFilterGraph2
    {
        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            Guid iid = typeof(IBaseFilter).GUID;
            object filter;
            pMoniker.BindToObject(pCtx, null, ref iid, out filter);
            ppFilter = (IBaseFilter)filter;
            return 0;
        }
    }
}
