using System;
using System.IO;
using System.Runtime.Serialization;
using WDSoftwareServicesLib;

namespace WDUpdateService
{
    /// <summary>
    /// What an installed or packaged MSI product reports: the package's own properties and, when a
    /// product of the same upgrade code is installed, that product's code and version.
    /// </summary>
    public class ProductInfo
    {
        public string productName;
        public string productCode;
        public string productVersion;
        public string upgradeCode;
        public bool isInstalled;
        public string installedProductCode;
        public string installedProductVersion;
    }

    [DataContract(Name = "ComponentUpgradeBase", Namespace = "http://schemas.datacontract.org/2004/07/WDUpdateService")]
    [KnownType(typeof(ComponentRelease))]
    [KnownType(typeof(ComponentUpgradeGroup))]
    public class ComponentUpgradeBase
    {
        /// <summary>
        /// Copies src to dst, creating dst's folder. Throws like File.Copy when the copy fails.
        /// </summary>
        public static void CopyFile(string src, string dst, bool overwrite)
        {
            string folder = Path.GetDirectoryName(dst);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (string.Compare(Path.GetFullPath(src), Path.GetFullPath(dst), StringComparison.OrdinalIgnoreCase) != 0)
            {
                System.IO.File.Copy(src, dst, overwrite);
            }
        }

        /// <summary>
        /// Reads the package's properties through the Windows Installer and looks up the installed
        /// product of the same upgrade code. Null when the package cannot be read (or there is no
        /// Windows Installer).
        /// </summary>
        public static ProductInfo GetProductInfo(string msiPath)
        {
            if (string.IsNullOrEmpty(msiPath) || !System.IO.File.Exists(msiPath))
            {
                return null;
            }

            try
            {
                IntPtr package;
                if (NativeMethods.MsiOpenPackageEx(msiPath, NativeMethods.MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE, out package) != 0)
                {
                    Log.Warning("GetProductInfo: cannot open package {0}", msiPath);
                    return null;
                }

                ProductInfo info = new ProductInfo();
                try
                {
                    info.productName = NativeMethods.GetProductProperty(package, "ProductName");
                    info.productCode = NativeMethods.GetProductProperty(package, "ProductCode");
                    info.productVersion = NativeMethods.GetProductProperty(package, "ProductVersion");
                    info.upgradeCode = NativeMethods.GetProductProperty(package, "UpgradeCode");
                }
                finally
                {
                    NativeMethods.MsiCloseHandle(package);
                }

                info.installedProductCode = NativeMethods.GetRelatedProduct(info.upgradeCode);
                info.isInstalled = !string.IsNullOrEmpty(info.installedProductCode);
                if (info.isInstalled)
                {
                    info.installedProductVersion = NativeMethods.GetProductInfo(info.installedProductCode, "VersionString");
                }
                return info;
            }
            catch (SystemException ex)
            {
                Log.Except("GetProductInfo {0}: {1}", msiPath, ex.Message);
            }
            return null;
        }
    }

    [DataContract(Name = "ComponentUpgradeGroup", Namespace = "http://schemas.datacontract.org/2004/07/WDUpdateService")]
    [KnownType(typeof(ComponentRelease))]
    public class ComponentUpgradeGroup : ComponentUpgradeBase
    {
    }
}
