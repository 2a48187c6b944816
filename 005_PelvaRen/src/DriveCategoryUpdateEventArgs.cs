/*
 * Carries a physical-disk list for drive category updates; pdlist starts null.
 */
using VelteDor;

namespace PelvaRen
{
    public class DriveCategoryUpdateEventArgs
    {
        public NORVENOR_PhysicalDisk pdlist = null;
        public DriveCategoryUpdateEventArgs()
        {
        }
    }
}
