/*
 * Wraps the advapi32 restart call and the msi.dll package and product queries in small helpers.
 * The helpers never pass on a failure code; it becomes an empty string, a null or a log line. A
 * package handle from MsiOpenPackageEx belongs to the caller, who must release it with
 * MsiCloseHandle after reading its properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using WDSoftwareServicesLib;

namespace WDUpdateService
{
    /// <summary>
    /// Windows calls: the reboot after an automatic update and the Windows Installer queries.
    /// Where Windows is absent these throw (DllNotFoundException), which the callers log.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Opens the package without reading this machine's installation state, so only the
        /// package's own properties are used.
        /// </summary>
        internal const int MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE = 1;
        const uint SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;
        const uint SHTDN_REASON_MINOR_INSTALLATION = 0x00000002;
        /// <summary>
        /// Combined in Reboot these make the reason code 0x80040002: 0x00040000 | 0x00000002 |
        /// 0x80000000.
        /// </summary>
        const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool InitiateSystemShutdownEx(string machineName, string message, uint timeout, bool forceAppsClosed, bool rebootAfterShutdown, uint reason);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiOpenPackageEx(string packagePath, int options, out IntPtr handle);

        [DllImport("msi.dll")]
        internal static extern uint MsiCloseHandle(IntPtr handle);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern uint MsiGetProductProperty(IntPtr product, string property, StringBuilder value, ref int length);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern uint MsiEnumRelatedProducts(string upgradeCode, int reserved, int index, StringBuilder productCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern uint MsiGetProductInfo(string product, string property, StringBuilder value, ref int length);

        /// <summary>
        /// Restarts the machine after the given number of seconds.
        /// </summary>
        public static void Reboot(int seconds)
        {
            try
            {
                // seconds is cast to uint as the timeout; forceAppsClosed and rebootAfterShutdown
                // are both true, so programs are closed without prompting and the machine
                // restarts.
                if (!InitiateSystemShutdownEx(null, null, (uint)seconds, true, true,
                    SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED))
                {
                    Log.Error("Reboot: InitiateSystemShutdownEx failed, error {0}", Marshal.GetLastWin32Error());
                }
            }
            catch (SystemException ex)
            {
                Log.Except("Reboot: {0}", ex.Message);
            }
        }

        internal static string GetProductProperty(IntPtr package, string property)
        {
            // length is passed in as the buffer size, and the call updates it through ref.
            int length = 256;
            StringBuilder value = new StringBuilder(length);
            // Any nonzero result, including a value too long for the 256-character buffer, gives
            // an empty string instead of an exception.
            return MsiGetProductProperty(package, property, value, ref length) == 0 ? value.ToString() : string.Empty;
        }

        /// <summary>
        /// The first installed product of this upgrade code, or null.
        /// </summary>
        internal static string GetRelatedProduct(string upgradeCode)
        {
            // 39 holds a product code in braces (38 characters) plus its terminating null.
            StringBuilder productCode = new StringBuilder(39);
            // Index 0 asks for the first related product only; any nonzero result, such as no
            // related product, gives null, which ComponentUpgradeBase.GetProductInfo tests with
            // IsNullOrEmpty.
            return MsiEnumRelatedProducts(upgradeCode, 0, 0, productCode) == 0 ? productCode.ToString() : null;
        }

        internal static string GetProductInfo(string productCode, string property)
        {
            int length = 256;
            StringBuilder value = new StringBuilder(length);
            // As with GetProductProperty, a failed query gives an empty string, so an installed
            // product can report an empty version.
            return MsiGetProductInfo(productCode, property, value, ref length) == 0 ? value.ToString() : string.Empty;
        }
    }
}
