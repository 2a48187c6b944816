using System;
using System.Collections.Generic;
using System.Linq;

namespace BSSDashboard
{
    /// <summary>
    /// Display strings of a port's addresses: one line for the tiles, one address per line for the
    /// detail tables.
    /// </summary>
    public static class Network
    {
        public static string MakeIPAddressString(List<string> ipAddresses)
        {
            return string.Join(", ", ipAddresses.Where(ip => !string.IsNullOrEmpty(ip)));
        }

        public static string MakeDetailedIPAddressString(List<string> ipAddresses)
        {
            return string.Join("\n", ipAddresses.Where(ip => !string.IsNullOrEmpty(ip)));
        }

        /// <summary>
        /// Each entry is a prefix length ("24"), shown as a dotted mask ("255.255.255.0") on its own
        /// line; an entry that is not a prefix length is shown as it is.
        /// </summary>
        public static string MakeDetailedSubnetMaskString(List<string> subnets)
        {
            List<string> masks = new List<string>();
            foreach (string subnet in subnets)
            {
                int prefix;
                if (int.TryParse(subnet, out prefix) && prefix >= 0 && prefix <= 32)
                {
                    uint mask = prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);
                    masks.Add(string.Format("{0}.{1}.{2}.{3}", mask >> 24, (mask >> 16) & 0xFF, (mask >> 8) & 0xFF, mask & 0xFF));
                }
                else
                {
                    masks.Add(subnet);
                }
            }
            return string.Join("\n", masks);
        }
    }
}
