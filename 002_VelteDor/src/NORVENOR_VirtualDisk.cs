/*
 * Holds the virtual disk objects read from the NORVENOR_VirtualDisk class and, after each load,
 * copies a boot flag onto every virtual disk that has a matching disk entry. Load lets the base
 * list fill itself from the collection first. It then reloads a private disk list and matches each
 * virtual disk to a disk by serial number, trying the virtual disk's Name before its UniqueId.
 * GetInstance returns a lazily created shared instance.
 */
using System.Linq;
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class NORVENOR_VirtualDisk : CimElementList
    {
        private static string Namespace = "\\root\\LanteLio";
        private static string Class = "NORVENOR_VirtualDisk";
        private static string Query = "Select * from " + Class;

        private static NORVENOR_VirtualDisk _instance = null;
        private static object lockObject = new object();
        private NORVENOR_Disk _disks;

        public static NORVENOR_VirtualDisk GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new NORVENOR_VirtualDisk();
                    }
                }
            }
            return _instance;
        }

        public NORVENOR_VirtualDisk() :
            base(Namespace, Class)
        {
            // Holds its own disk list rather than the shared NORVENOR_Disk instance, so it reloads
            // that list on every Load.
            _disks = new NORVENOR_Disk();
        }
        /// <summary>
        /// Returns false only when the base load fails. If the disk list fails to reload, the
        /// method still returns true and leaves BootFromDisk unchanged on every virtual disk.
        /// </summary>
        public override bool Load(ManagementObjectCollection col)
        {
            if (!base.Load(col))
            {
                return false;
            }

            if (_disks.Load())
            {
                foreach (VirtualDiskCimElement vd in this.Values)
                {
                    DiskCimElement disk = GetDiskInfo(vd.Name);

                    // UniqueId is tried only when no disk serial number equals Name. A virtual
                    // disk that matches neither keeps its BootFromDisk value as it was.
                    if (disk == null)
                    {
                        disk = GetDiskInfo(vd.UniqueId);
                    }

                    if (disk != null)
                    {
                        vd.BootFromDisk = disk.BootFromDisk;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Scans the disks in list order and returns the first one whose SerialNumber equals the
        /// argument under a case-sensitive string.Compare, or null if none does. Two null strings
        /// compare equal, so a null argument matches a disk whose serial number is also null.
        /// </summary>
        private DiskCimElement GetDiskInfo(string serialNumber)
        {
            DiskCimElement diskInfo = null;

            foreach (var entry in _disks)
            {
                DiskCimElement elem = (DiskCimElement)entry.Value;
                if (string.Compare(elem.SerialNumber, serialNumber) == 0)
                {
                    diskInfo = elem;
                    break;
                }
            }

            return diskInfo;
        }
    }
}
