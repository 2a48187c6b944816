using System.Management;

namespace VelteDor
{
    /// <summary>
    /// Return codes of the alert provider's methods.
    /// </summary>
    public enum ErrorCode : uint
    {
        ERROR_SUCCESS = 0,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_NOT_FOUND = 1168,
    }

    /// <summary>
    /// Scopes of the management namespaces; the product's own namespace is the default.
    /// </summary>
    public static class Cim
    {
        public const string DefaultNamespace = "\\root\\WD_Technologies";

        public static ManagementScope GetScope()
        {
            return GetScope(DefaultNamespace);
        }

        public static ManagementScope GetScope(string ns)
        {
            return new ManagementScope(ns);
        }
    }
}
