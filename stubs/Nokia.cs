// Stand-in for the wrappers of Nokia's PC connectivity DLLs. Each call goes into the DLL, which
// is absent here, so it throws DllNotFoundException and the program reports Nokia devices as not
// supported. Only the members that the program calls are here.
using System.Runtime.InteropServices;

namespace PCCAPIUtils
{
    public static class PCCAPIUtils
    {
        public static string CONAError2String(int errorCode)
        {
            return string.Format("connectivity error 0x{0:x8}", errorCode);
        }
    }
}

namespace CONADeviceManagement
{
    public static class CONADeviceManagement
    {
        [DllImport("ConnAPI")]
        public static extern int DMAPI_Initialize(int apiVersion, int reserved);

        [DllImport("ConnAPI")]
        public static extern int CONAOpenDM(ref int handle);
    }
}

namespace CAContentAccess
{
    public static class DAContentAccess
    {
        [DllImport("CAAPI")]
        public static extern int CAAPI_Initialize(int apiVersion, int reserved);
    }
}
