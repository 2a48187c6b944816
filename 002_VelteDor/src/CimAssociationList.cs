/*
 * Holds the instances of one association class as a list of string pairs, each pair the keys of
 * the two objects it links. Load replaces the pairs under a lock from a query of the association
 * class. GetPrimary and GetSecondary match a key against one side of each pair. They fetch the
 * other side's objects from that class's singleton element list, loading that list first if it has
 * never loaded. A class name that matches no known list gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    /// <summary>
    /// One association class read as (primary key, secondary key) pairs. The elements at either end
    /// come from the singleton list of their class, so what that list's Load set is seen here.
    /// </summary>
    public abstract class CimAssociationList : List<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Field names the reference property read on each association instance, and Key names the
        /// key looked for inside that property's object path. The class names choose the element
        /// list in GetElementList and label the lines of Dump.
        /// </summary>
        private string Namespace;
        private string AssociationClass;
        private string PrimaryClass;
        private string PrimaryField;
        private string PrimaryKey;
        private string SecondaryClass;
        private string SecondaryField;
        private string SecondaryKey;
        /// <summary>
        /// Guards only Load, so two loads cannot clear and refill the pairs at the same time.
        /// </summary>
        private object objectLock = new object();
        private bool _isInitialized;
        public bool IsInitialized { get { return _isInitialized; } }

        protected CimAssociationList(string ns, string assocClass, string primaryClass, string primaryField, string primaryKey,
                                     string secondaryClass, string secondaryField, string secondaryKey)
        {
            this.Namespace = ns;
            this.AssociationClass = assocClass;
            this.PrimaryClass = primaryClass;
            this.PrimaryField = primaryField;
            this.PrimaryKey = primaryKey;
            this.SecondaryClass = secondaryClass;
            this.SecondaryField = secondaryField;
            this.SecondaryKey = secondaryKey;
        }

        public virtual bool Load(bool force)
        {
            // Without force, the query runs only until a first load succeeds. After that, the call
            // returns true without touching the pairs.
            return (force || !IsInitialized) ? Load() : true;
        }

        public virtual bool Load()
        {
            lock (this.objectLock)
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(Cim.GetScope(this.Namespace),
                        new ObjectQuery(String.Format("SELECT * FROM {0}", this.AssociationClass)));
                    // The pairs are cleared before the query is enumerated. If the query then
                    // fails, the list may be left empty or partly filled, Load returns false, and
                    // IsInitialized keeps its earlier value.
                    this.Clear();
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // Each association instance adds exactly one pair: (primary key, secondary
                        // key). Duplicates are kept.
                        this.Add(new KeyValuePair<string, string>(ExtractKey(mo, this.PrimaryField, this.PrimaryKey),
                                                                  ExtractKey(mo, this.SecondaryField, this.SecondaryKey)));
                    }
                    _isInitialized = true;
                    return true;
                }
                catch (SystemException e)
                {
                    Log.Except("CimAssociationList.Load(): exception when loading class {0}. {1}", this.AssociationClass, e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// The reference property holds an object path; the key is the text after its last "key=".
        /// </summary>
        public virtual string ExtractKey(ManagementObject mo, string fieldName, string keyName)
        {
            // The key is taken from the object path with Base.ExtractId. A missing property gives
            // an empty key.
            return Base.ExtractId(Base.GetStringVal(mo, fieldName), keyName);
        }

        public virtual string Dump()
        {
            string s = String.Empty;
            foreach (KeyValuePair<string, string> kvp in this)
            {
                // One line per pair, e.g. "ClassA=1 ClassB=7" for the pair (1, 7) with those class
                // names.
                s += String.Format("{0}={1} {2}={3}", this.PrimaryClass, kvp.Key, this.SecondaryClass, kvp.Value) + Environment.NewLine;
            }
            return s;
        }

        /// <summary>
        /// The primary elements linked to the given secondary key; never null.
        /// </summary>
        public List<CimElement> GetPrimary(string secondaryKey)
        {
            return Resolve(this.PrimaryClass, secondaryKey, false);
        }

        /// <summary>
        /// The secondary elements linked to the given primary key; never null.
        /// </summary>
        public List<CimElement> GetSecondary(string primaryKey)
        {
            return Resolve(this.SecondaryClass, primaryKey, true);
        }

        private List<CimElement> Resolve(string cls, string key, bool byPrimary)
        {
            List<CimElement> result = new List<CimElement>();
            // The list is the singleton of the class on the wanted side, and Load(false) loads it
            // only if it has never loaded. It is not refreshed here.
            CimElementList list = GetElementList(cls);
            if (list == null)
            {
                return result;
            }
            list.Load(false);
            // Loops over an array copy of the pairs rather than over the list itself. Keys match
            // without regard to case.
            foreach (KeyValuePair<string, string> kvp in this.ToArray())
            {
                if (String.Equals(byPrimary ? kvp.Key : kvp.Value, key, StringComparison.OrdinalIgnoreCase))
                {
                    // The key from the other side of each matching pair is looked up in the
                    // element list. Keys with no element there are skipped.
                    CimElement elem = list.GetByKey(byPrimary ? kvp.Value : kvp.Key);
                    if (elem != null)
                    {
                        result.Add(elem);
                    }
                }
            }
            return result;
        }

        private static CimElementList GetElementList(string cls)
        {
            // Class names match in any case. Any class not listed gives null, which Resolve turns
            // into an empty result.
            switch (cls.ToUpperInvariant())
            {
                case "NORVENOR_DISK": return NORVENOR_Disk.GetInstance();
                case "NORVENOR_PARTITION": return NORVENOR_Partition.GetInstance();
                case "NORVENOR_PHYSICALDISK": return NORVENOR_PhysicalDisk.GetInstance();
                case "NORVENOR_VIRTUALDISK": return NORVENOR_VirtualDisk.GetInstance();
                case "NORVENOR_VOLUME": return NORVENOR_Volume.GetInstance();
                case "NORVENOR_STORAGEPOOL": return NORVENOR_StoragePool.GetInstance();
                case "NORVENOR_STORAGESUBSYSTEM": return NORVENOR_StorageSubsystem.GetInstance();
                case "NORVENOR_STORAGEJOB": return NORVENOR_StorageJob.GetInstance();
                case "NORVENOR_STORAGEOBJECT": return NORVENOR_StorageObject.GetInstance();
                case "NORVENOR_RESILIENCYSETTING": return NORVENOR_ResiliencySetting.GetInstance();
                default: return null;
            }
        }
    }
}
