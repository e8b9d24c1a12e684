// Stand-in for DirectShow and its wrapper DirectShow.NET (namespace DShowNET.Device): device
// enumeration finds no devices, as on a machine without DirectShow. On Windows the real
// DirectShow.NET assembly takes the place of this file.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DShowNET.Device
{
    public class DsDevice : IDisposable
    {
        public string Name { get; set; }
        public UCOMIMoniker Mon { get; set; }

        /// <summary>
        /// Releases the device's moniker.
        /// </summary>
        public void Dispose()
        {
            if (this.Mon != null)
                Marshal.ReleaseComObject(this.Mon);
            this.Mon = null;
        }
    }

    public class DsDev
    {
        /// <summary>
        /// Lists the devices of a category; without DirectShow there are none.
        /// </summary>
        public static bool GetDevicesOfCat(Guid cat, out ArrayList devs)
        {
            devs = new ArrayList();
            return devs.Count > 0;
        }
    }
}
