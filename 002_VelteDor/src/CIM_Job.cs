/*
 * Provides the generic machinery for reading WMI classes into keyed in-memory collections.
 * CimElement is one row: it loads its fields from a ManagementObject and supplies its own
 * dictionary key. CimElementList queries a namespace and class, asks Factory to build one element
 * per returned object, and stores each under that element's key. Load must be called before the
 * list has content, and Load(bool) skips the query once a load has succeeded. JobCimElement and
 * CIM_Job apply this to job records, with CIM_Job kept as a lazily created singleton.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace VelteDor
{
    public abstract class CimElement
    {
        public abstract void Load(ManagementObject mo);
        public abstract object GetPrimaryKey();
        public abstract string Dump();

        public CimElement()
        {
        }
        /// <summary>
        /// Load is virtual and runs here, before a derived constructor's body, so overrides must
        /// get everything from the passed object; a null object leaves all fields at their
        /// defaults.
        /// </summary>
        public CimElement(ManagementObject mo)
        {
            if (mo != null)
            {
                this.Load(mo);
            }
        }

        private ManagementObject _mo = null;
        /// <summary>
        /// Filled only by CimElementList.Load when KeepObject is true, so the element keeps its
        /// source WMI object after loading.
        /// </summary>
        public ManagementObject Object
        {
            get
            {
                return _mo;
            }
            set
            {
                _mo = value;
            }
        }
    }

    public class JobCimElement : CimElement
    {
        public string ElementName;
        public string EventID;
        public string InstanceID;
        public string JobStatus;
        public DateTime StartTime;

        public JobCimElement() : base() { }
        public JobCimElement(ManagementObject mo) : base(mo) { }

        public override object GetPrimaryKey()
        {
            return this.InstanceID;
        }

        /// <summary>
        /// EventID is never read from WMI; it is reset to an empty string whenever the reads before
        /// it succeed.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                this.ElementName = Base.GetStringVal(mo, "ElementName");
                this.InstanceID = Base.GetStringVal(mo, "InstanceID");
                this.JobStatus = Base.GetStringVal(mo, "JobStatus");
                this.StartTime = Base.GetDateTimeVal(mo, "StartTime");
                this.EventID = String.Empty;
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("JobCimElement.Load() exception: {0}", e.Message);
            }
        }

        public override string Dump()
        {
            string s = "Job number : " + this.InstanceID + Environment.NewLine;
            s += "Event ID : " + this.EventID + Environment.NewLine;
            s += "Description : " + this.ElementName + Environment.NewLine;
            s += "Status : " + this.JobStatus + Environment.NewLine;
            s += "Start Time : " + this.StartTime.ToString() + Environment.NewLine;
            s += Environment.NewLine;
            return s;
        }
    }

/// <summary>
/// Keys are whatever GetPrimaryKey returns, so two WMI objects with the same key cannot both be
/// held.
/// </summary>
public abstract class CimElementList : System.Collections.Generic.Dictionary<object, CimElement>
    {

        private string Namespace= string.Empty;
        private string Class= string.Empty;
        private string Query = string.Empty;
        private bool _KeepObject = false;
        private object objectLock = new object();
        private bool _isInitialized;
        public bool IsInitialized { get { return _isInitialized; } }

        protected CimElementList(string ns, string cname, string query)
        {
            this.Namespace = ns;
            this.Class = cname;
            this.Query = query;
        }
        protected CimElementList(string ns, string cname) : this(ns, cname, String.Empty) { }

        /// <summary>
        /// Returns the element stored under key, or null when absent.
        /// </summary>
        public CimElement GetByKey(object key)
        {
            CimElement elem = Factory.Create(this.Class);
            if (this.TryGetValue(key, out elem))
            {
                return elem;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shallow copy: the new list holds the same element objects, so changes to an element show
        /// in both lists. Namespace, class and query come from T's own constructor, and the clone
        /// reports IsInitialized false, so calling Load(false) on it will query and replace the
        /// copied entries.
        /// </summary>
        public T Clone<T>() where T : CimElementList, new()
        {
            T list = System.Activator.CreateInstance<T>();
            
            list._KeepObject = this._KeepObject;

            foreach (object key in this.Keys)
            {
                if (key != null)
                {
                    list.Add(key, this[key]);
                }
            }
            return list;
        }

        /// <summary>
        /// Queries only when forced or when no earlier load has succeeded; otherwise returns true
        /// without touching the data.
        /// </summary>
        public virtual bool Load(bool force)
        {
            bool status = true;
            if(force || !IsInitialized)
            {
                status = Load();
            }
            
            return status;
        }

        public virtual bool Load()
        {
            try
            {
                string q = string.Empty;
                // With no query supplied, as for CIM_Job, this builds SELECT * FROM CIM_Job.
                if (string.IsNullOrEmpty(Query))
                {
                    q = String.Format("SELECT * FROM {0}", this.Class);
                }
                else
                {
                    q = Query;
                }
                System.Management.ManagementObjectSearcher moSearch = new System.Management.ManagementObjectSearcher(Cim.GetScope(this.Namespace), new System.Management.ObjectQuery(q));
                return Load(moSearch.Get());
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except("CimElementList.Load(): exception when loading class {0}. {1}", this.Class, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The list is cleared first and then filled under objectLock. If building or adding an
        /// element throws, e.g. a duplicate key raising ArgumentException, the list keeps the
        /// entries added so far, IsInitialized is left unchanged and false is returned.
        /// </summary>
        public virtual bool Load(System.Management.ManagementObjectCollection col)
        {
            bool status = true;
            lock (this.objectLock)
            {
                try
                {
                    this.Clear();
                    foreach (System.Management.ManagementObject mo in col)
                    {
                        if (mo != null)
                        {
                            CimElement elem = Factory.Create(this.Class, mo);

                            if (this.KeepObject)
                            {
                                elem.Object = mo;
                            }
                            this.Add(elem.GetPrimaryKey(), elem);
                        }
                    }

                    _isInitialized = true;
                }
                catch (System.SystemException e)
                {
                    status = false;
                    WDSoftwareServicesLib.Log.Except("CimElementList.Load(): exception when loading class {0}. {1}", this.Class, e.Message);
                }
            }

            return status;
        }

        public bool KeepObject
        {
            get
            {
                return _KeepObject;
            }
            set
            {
                _KeepObject = value;
            }
        }

        /// <summary>
        /// Concatenates each element's Dump in dictionary enumeration order.
        /// </summary>
        public string Dump()
        {
            string s = String.Empty;
            Dictionary<object, CimElement>.Enumerator enumerator = this.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var kv = enumerator.Current;
                CimElement elem = kv.Value;
                s += elem.Dump();
            }
            return s;
        }
    }

public class CIM_Job : CimElementList
    {
        private static string Namespace = @"\ROOT\lsimr13";
        private static string Class = "CIM_Job";
        private static string Query = "Select * from " + Class;

        private static CIM_Job _instance = null;
        private static object lockObject = new object();

        /// <summary>
        /// Double-checked locking creates only one instance; it starts empty until Load is called.
        /// </summary>
        public static CIM_Job GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new CIM_Job();
                }
            }
            return _instance;
        }

        protected CIM_Job() : base(Namespace, Class)
        {
        }
    }
}
