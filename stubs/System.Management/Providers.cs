// Stands in for WMI's System.Management: the vendor's providers behind the methods the callers
// invoke. NORVENOR_Alert's static methods keep the alerts in the store and raise
// NORVENOR_AlertIndication; the storage methods set the state they name, return 0 and raise
// NORVENOR_StorageModificationEvent (plus __InstanceModificationEvent) for the changed object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    internal static class Providers
    {
        public const string StorageNamespace = "root\\WD_Technologies";
        private const uint Ok = 0, InvalidParameter = 87, NotFound = 1168;

        /// <summary>In-parameters of each method, as name:cimtype.</summary>
        private static readonly Dictionary<string, string> Signatures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "NORVENOR_Alert.WriteEntry", "AlertID:string,Caption:string,Message:string,Severity:uint16,RawData:uint8[],Source:string,CategoryNumber:uint16,EmailNotificationState:uint16,ResolutionState:uint16" },
            { "NORVENOR_Alert.RemoveAlert", "AlertID:string" },
            { "NORVENOR_Alert.SetResolutionState", "AlertID:string,ResolutionState:uint16" },
            { "NORVENOR_Alert.SetEmailNotificationState", "AlertID:string,EmailNotificationState:uint16" },
            { "NORVENOR_Alert.RemoveAllAlerts", "" },
            { "NORVENOR_PhysicalDisk.RequestStateChange", "RequestedState:uint16,ConsentToUse:boolean" },
            { "NORVENOR_PhysicalDisk.InitializeNewDrive", "control:uint16" },
            { "NORVENOR_PhysicalDisk.SetLocationIndicator", "IndicatorOn:boolean" },
            { "NORVENOR_PhysicalDisk.SetJBODMode", "enableJBODMode:boolean" },
            { "NORVENOR_StorageSubsystem.SetJBODMode", "enableJBODMode:boolean" },
            { "NORVENOR_StorageSubsystem.DeleteVirtualDisk", "VirtualDiskObjectId:string" },
            { "NORVENOR_StorageSubsystem.RebuildVirtualDisk", "VirtualDiskObjectId:string,PhysicalDiskObjectIds:string[]" },
            { "NORVENOR_StorageSubsystem.MigrateVirtualDisk", "VirtualDiskObjectId:string,PhysicalDiskObjectIds:string[],ResiliencySettingName:string" },
            { "NORVENOR_StorageJob.RequestStateChange", "RequestedState:uint16" },
        };

        public static ManagementBaseObject GetParameters(string cls, string method)
        {
            string sig;
            if (!Signatures.TryGetValue(cls + "." + method, out sig))
            {
                throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method " + cls + "." + method);
            }
            ManagementBaseObject p = new ManagementBaseObject(null, "__PARAMETERS");
            foreach (string decl in sig.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nt = decl.Split(':');
                p.Add(nt[0], nt[1], null);
            }
            return p;
        }

        public static ManagementBaseObject Invoke(ManagementObject target, string method, ManagementBaseObject inParams)
        {
            target.EnsureLoaded();
            ManagementBaseObject p = GetParameters(target.ClassName, method);
            if (inParams != null)
            {
                foreach (Prop given in inParams.Props)
                {
                    p.SetPropertyValue(given.Name, given.Value);
                }
            }
            uint rc = target.ClassName.Equals("NORVENOR_Alert", StringComparison.OrdinalIgnoreCase)
                ? Alert(method, p) : Storage(target, method, p);
            ManagementBaseObject outParams = new ManagementBaseObject(null, "__PARAMETERS");
            outParams.Add("ReturnValue", "uint32", rc);
            return outParams;
        }

        private static uint Alert(string method, ManagementBaseObject p)
        {
            string id = p.Find("AlertID") == null ? null : (string)p["AlertID"];
            if (!method.Equals("RemoveAllAlerts", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(id))
            {
                return InvalidParameter;
            }
            Func<ManagementObject, bool> byId = a => string.Equals((string)a["AlertID"], id, StringComparison.OrdinalIgnoreCase);
            Dictionary<string, object> key = new Dictionary<string, object> { { "AlertID", id } };
            ManagementBaseObject alert = null;
            switch (method.ToLowerInvariant())
            {
                case "writeentry":
                    ManagementObject mo = new ManagementObject();
                    mo.Bind(StorageNamespace, "NORVENOR_Alert", new[] { "AlertID" });
                    mo.Add("AlertID", "string", id);
                    mo.Add("Caption", "string", p["Caption"]);
                    mo.Add("Message", "string", p["Message"]);
                    mo.Add("Severity", "uint16", p["Severity"] ?? (ushort)0);
                    mo.Add("Source", "string", p["Source"]);
                    mo.Add("CategoryNumber", "uint16", p["CategoryNumber"] ?? (ushort)0);
                    mo.Add("Data", "uint8[]", p["RawData"]);
                    mo.Add("MachineName", "string", Environment.MachineName);
                    mo.Add("ResolutionState", "uint16", p["ResolutionState"] ?? (ushort)0);
                    mo.Add("EmailNotificationState", "uint16", p["EmailNotificationState"] ?? (ushort)0);
                    mo.Add("TimeGenerated", "datetime", ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now));
                    mo.Add("TimeResolved", "datetime", null);
                    Store.Put(mo);
                    alert = mo;
                    break;
                case "removealert":
                    List<ManagementObject> all = Store.Instances(StorageNamespace, "NORVENOR_Alert");
                    alert = all.FirstOrDefault(byId);
                    if (alert == null || Store.Delete(StorageNamespace, "NORVENOR_Alert", byId) == 0)
                    {
                        return NotFound;
                    }
                    break;
                case "setresolutionstate":
                case "setemailnotificationstate":
                    string prop = method.Substring(3);
                    object state = p[prop];
                    if (state == null)
                    {
                        return InvalidParameter;
                    }
                    ManagementObject[] changed = Store.Modify(StorageNamespace, "NORVENOR_Alert", key, a =>
                    {
                        a.Add(prop, "uint16", state);
                        if (prop == "ResolutionState")
                        {
                            // Resolved (any state but Unresolved) stamps TimeResolved.
                            a.Add("TimeResolved", "datetime", (ushort)state == 0 ? null : ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now));
                        }
                        return true;
                    });
                    if (changed == null)
                    {
                        return NotFound;
                    }
                    alert = changed[1];
                    break;
                case "removeallalerts":
                    Store.Delete(StorageNamespace, "NORVENOR_Alert", a => true);
                    break;
            }
            ManagementBaseObject ev = new ManagementBaseObject(StorageNamespace, "NORVENOR_AlertIndication");
            foreach (string name in new[] { "AlertID", "Caption", "Message", "Severity", "Source", "CategoryNumber", "MachineName", "ResolutionState", "EmailNotificationState", "TimeGenerated" })
            {
                Prop v = alert == null ? null : alert.Find(name);
                ev.Add(name, v == null ? "string" : v.Type, v == null ? null : v.Value);
            }
            ev.Add("MethodName", "string", method);
            Store.RaiseEvent(ev);
            return Ok;
        }

        private static uint Storage(ManagementObject target, string method, ManagementBaseObject p)
        {
            string name = target.ClassName + "." + method;
            switch (name.ToLowerInvariant())
            {
                case "norvenor_physicaldisk.requeststatechange":
                    return Set(target, "RequestedState", p["RequestedState"], "ConsentToUse", p["ConsentToUse"]);
                case "norvenor_physicaldisk.initializenewdrive":
                    return Set(target);
                case "norvenor_physicaldisk.setlocationindicator":
                    return Set(target, "IsIndicationEnabled", p["IndicatorOn"]);
                case "norvenor_physicaldisk.setjbodmode":
                case "norvenor_storagesubsystem.setjbodmode":
                    return Set(target, "JBODMode", p["enableJBODMode"]);
                case "norvenor_storagejob.requeststatechange":
                    // Start, Suspend, Terminate, Kill, Service (2..6) lead to Running, Suspended,
                    // Terminated, Killed, Service (4, 5, 8, 9, 11).
                    ushort req = (ushort)(p["RequestedState"] ?? (ushort)0);
                    ushort[] states = { 0, 0, 4, 5, 8, 9, 11 };
                    return req < states.Length && req >= 2 ? Set(target, "State", states[req]) : InvalidParameter;
                case "norvenor_storagesubsystem.deletevirtualdisk":
                    return DeleteVirtualDisk((string)p["VirtualDiskObjectId"]);
                case "norvenor_storagesubsystem.rebuildvirtualdisk":
                case "norvenor_storagesubsystem.migratevirtualdisk":
                    return RebuildVirtualDisk(target.Namespace, (string)p["VirtualDiskObjectId"], (string[])p["PhysicalDiskObjectIds"],
                        p.Find("ResiliencySettingName") == null ? null : (string)p["ResiliencySettingName"]);
            }
            throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method " + name);
        }

        /// <summary>Sets name/value pairs on the stored instance and raises its change events.</summary>
        internal static uint Set(ManagementObject target, params object[] nameValues)
        {
            ManagementObject[] changed = Store.Modify(target.Namespace, target.ClassName, target.Keys(), mo =>
            {
                for (int i = 0; i + 1 < nameValues.Length; i += 2)
                {
                    Prop old = mo.Find((string)nameValues[i]);
                    mo.Add((string)nameValues[i], old != null ? old.Type : CimValue.TypeOf(nameValues[i + 1]), nameValues[i + 1]);
                }
                return true;
            });
            if (changed == null)
            {
                return NotFound;
            }
            RaiseChange(changed[0], changed[1], "NORVENOR_StorageModificationEvent");
            return Ok;
        }

        /// <summary>
        /// Raises __InstanceModificationEvent for any change, and for the vendor's storage classes the
        /// given storage event (SourceClassName, SourceObjectId).
        /// </summary>
        internal static void RaiseChange(ManagementObject before, ManagementObject after, string storageEvent)
        {
            ManagementObject obj = after ?? before;
            if (before != null && after != null)
            {
                ManagementBaseObject mod = new ManagementBaseObject(obj.Namespace, "__InstanceModificationEvent");
                mod.Add("TargetInstance", "object", after);
                mod.Add("PreviousInstance", "object", before);
                Store.RaiseEvent(mod);
            }
            if (obj.ClassName.StartsWith("NORVENOR_", StringComparison.OrdinalIgnoreCase) && Store.SameNamespace(obj.Namespace, StorageNamespace))
            {
                ManagementBaseObject ev = new ManagementBaseObject(obj.Namespace, storageEvent);
                ev.Add("SourceClassName", "string", obj.ClassName);
                ev.Add("SourceObjectId", "string", obj.Find("ObjectId") == null ? null : obj.Find("ObjectId").Value);
                Store.RaiseEvent(ev);
            }
        }

        /// <summary>True when the association instance has a reference to the object with this ObjectId.</summary>
        private static bool Links(ManagementObject assoc, string cls, string objectId)
        {
            foreach (Prop p in assoc.Props.Where(p => p.Value is string && ManagementPath.IsObjectPath((string)p.Value)))
            {
                string ns, refClass, id;
                Dictionary<string, string> keys;
                ManagementPath.Split((string)p.Value, out ns, out refClass, out keys);
                if (Store.IsA(refClass, cls) && keys.TryGetValue("ObjectId", out id) && string.Equals(id, objectId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static uint DeleteVirtualDisk(string vdId)
        {
            List<ManagementObject> vds = Store.Instances(StorageNamespace, "NORVENOR_VirtualDisk");
            ManagementObject vd = vds.FirstOrDefault(v => string.Equals((string)v["ObjectId"], vdId, StringComparison.OrdinalIgnoreCase));
            if (vd == null)
            {
                return NotFound;
            }
            Store.Delete(StorageNamespace, "NORVENOR_VirtualDisk", v => string.Equals((string)v["ObjectId"], vdId, StringComparison.OrdinalIgnoreCase));
            foreach (string cls in Store.ClassNames(StorageNamespace).Where(c => c.IndexOf("To", StringComparison.Ordinal) > 0))
            {
                Store.Delete(StorageNamespace, cls, a => Links(a, "NORVENOR_VirtualDisk", vdId));
            }
            RaiseChange(vd, null, "NORVENOR_StorageDepartureEvent");
            return Ok;
        }

        /// <summary>The virtual disk comes back healthy on the given drives (and the given resiliency, when migrated).</summary>
        private static uint RebuildVirtualDisk(string ns, string vdId, string[] pdIds, string resiliency)
        {
            if (string.IsNullOrEmpty(vdId) || pdIds == null || pdIds.Length == 0)
            {
                return InvalidParameter;
            }
            List<ManagementObject> links = Store.Instances(StorageNamespace, "NORVENOR_VirtualDiskToPhysicalDisk");
            foreach (string pdId in pdIds.Where(pd => !links.Any(a => Links(a, "NORVENOR_VirtualDisk", vdId) && Links(a, "NORVENOR_PhysicalDisk", pd))))
            {
                ManagementObject link = new ManagementObject();
                link.Bind(ns, "NORVENOR_VirtualDiskToPhysicalDisk", new[] { "VirtualDisk", "PhysicalDisk" });
                link.Add("VirtualDisk", "reference", Reference(ns, "NORVENOR_VirtualDisk", vdId));
                link.Add("PhysicalDisk", "reference", Reference(ns, "NORVENOR_PhysicalDisk", pdId));
                Store.Put(link);
            }
            ManagementObject vd = new ManagementObject();
            vd.Bind(ns, "NORVENOR_VirtualDisk", new[] { "ObjectId" });
            vd.Add("ObjectId", "string", vdId);
            return resiliency == null
                ? Set(vd, "HealthStatus", (ushort)0, "OperationalStatus", new ushort[] { 2 })
                : Set(vd, "HealthStatus", (ushort)0, "OperationalStatus", new ushort[] { 2 }, "ResiliencySettingName", resiliency);
        }

        private static string Reference(string ns, string cls, string objectId)
        {
            return "\\\\" + Environment.MachineName + "\\" + Store.NormalizeNamespace(ns) + ":" + cls + ".ObjectId=\"" + objectId + "\"";
        }
    }
}
