/*
 * Maps NORVENOR_StorageJob WMI instances onto StorageJobCimElement objects and lets callers ask a
 * job to change state. Load copies properties through the Base readers and through static decoders
 * that turn raw 16-bit numbers into the nested enums. These decoders fall back to Unknown: the
 * array decoder does so on a null or empty value, and the single-value decoders do so when the
 * read throws. NORVENOR_StorageJob is the shared CimElementList for the class, and its
 * RequestStateChange invokes the WMI method of that name on the object behind a loaded element.
 */
namespace VelteDor
{
    using System;
    using System.Management;
    using WDSoftwareServicesLib;

    public class StorageJobCimElement : CimElement
    {
        /// <summary>
        /// Members count up from Unknown = 0, so OK is 2, Completed is 17 and PowerMode is 18. Raw
        /// status numbers decode by this position.
        /// </summary>
        public enum // based on the native value
        OperationalStatusEnum : int
        { Unknown = 0, Other, OK, Degraded, Stressed, PredictiveFailure, Error, NonRecoverableError,
          Starting, Stopping, Stopped, InService, NoContact, LostCommunication, Aborted, Dormant,
          SupportingEntityInError, Completed, PowerMode };

        /// <summary>
        /// These numbers are sent, not read. RequestStateChange passes the chosen member as a
        /// ushort, so Terminate goes out as 4.
        /// </summary>
        public enum // based on the WMI value
        JobRequestStateEnum : int
        { Unknown = 0, Start = 2, Suspend = 3, Terminate = 4, Kill = 5, Service = 6 };

        /// <summary>
        /// The last two members are above 32767 but still fit the unsigned 16-bit value that
        /// GetJobState reads, so a raw 32768 decodes as CompletedWithErrors.
        /// </summary>
        public enum // based on the native value
        JobStateEnum : int
        { Unknown = 0, Other = 1, New = 2, Started = 3, Running = 4, Suspended = 5, ShuttingDown = 6, Completed = 7, Terminated = 8, Killed = 9, Exception = 10, Service = 11, QueryPending = 12, Reserved = 13, CompletedWithErrors = 32768, CompletedWithFailedOrSkippedItems = 32769 };

        /// <summary>
        /// Implicit values run from 0 to 4, so a raw 3 reads as ContinueWithNextJob.
        /// </summary>
        public enum // based on the native value

        RecoveryActionEnum : int
        { Unknown = 0, Other, DoNotContinue, ContinueWithNextJob, RerunJob };

        public enum  // based on the native value

        TimeFormatEnum : int
        { Unknown = 0, LocalTime = 1, UTCTime = 2, };

        public enum  // based on the native value

         JobTypeEnum : int
        {
            Unknown = 0, Initialize, Rebuild, Migrate, Verify, Reserved
        };

        /// <summary>
        /// These initializers are what an element shows before Load. A field also keeps its value
        /// if Load stops at an earlier exception. OperationalStatus and StatusDescription start as
        /// one-item arrays rather than null.
        /// </summary>
        public bool DeleteOnCompletion = false;
        public string Description = null;
        public TimeSpan ElapsedTime = new System.TimeSpan(0);
        public UInt16 ErrorCode = 0;
        public string ErrorDescription = null;
        public bool IsBackgroundTask = false;
        public JobTypeEnum JobType = JobTypeEnum.Unknown;
        public TimeFormatEnum LocalOrUtcTime = TimeFormatEnum.Unknown;
        public string Name = null;
        public string ObjectId = null;
        public OperationalStatusEnum[] OperationalStatus = { OperationalStatusEnum.Unknown };
        public string OtherRecoveryAction = null;
        public UInt16 PercentComplete = 0;
        public RecoveryActionEnum RecoveryAction = RecoveryActionEnum.Unknown;
        public JobStateEnum State = JobStateEnum.Unknown;
        public string Status = null;
        public string[] StatusDescription = { string.Empty };
        public TimeSpan TimeBeforeRemoval = new System.TimeSpan(0);
        public DateTime TimeOfLastStateChange = default(DateTime);
        public DateTime TimeSubmitted = default(DateTime);
        public string UniqueId = null;

        public StorageJobCimElement()
            : base()
        { }

        public StorageJobCimElement(ManagementObject mo)
            : base(mo)
        {  }

        /// <summary>
        /// Returns ObjectId, which stays null until Load has set it.
        /// </summary>
        public override object GetPrimaryKey()
        { 
            return ObjectId;
        }

        // Load a CIM instance into a CimElement
        public override void Load(ManagementObject mo)
        {
            // All reads run top to bottom inside one try. An exception in one read leaves that
            // field and every later one unchanged; the error is logged and Load returns normally.
            try
            {
                DeleteOnCompletion = Base.GetBoolVal(mo, "DeleteOnCompletion");
                Description = Base.GetStringVal(mo, "Description");
                ElapsedTime = Base.GetTimeSpanVal(mo, "ElapsedTime");
                ErrorCode = Base.GetUInt16Val(mo, "ErrorCode");
                // ErrorDescription is read from its own "ErrorDescription" property.
                ErrorDescription = Base.GetStringVal(mo, "ErrorDescription");
                IsBackgroundTask = Base.GetBoolVal(mo, "IsBackgroundTask");
                JobType = GetJobType(mo, "JobType");
                LocalOrUtcTime = GetTimeFormat(mo, "LocalOrUtcTime");
                Name = Base.GetStringVal(mo, "Name");
                ObjectId = Base.GetIdVal(mo, "ObjectId");
                // Operational status is read from the record; a missing value gives a single Unknown.
                OperationalStatus = GetOperationalStatus(mo, "OperationalStatus");
                OtherRecoveryAction = Base.GetStringVal(mo, "OtherRecoveryAction");
                PercentComplete = Base.GetUInt16Val(mo, "PercentComplete");
                RecoveryAction = GetRecoveryAction(mo, "RecoveryAction");
                State = GetJobState(mo, "State");
                Status = Base.GetStringVal(mo, "Status");
                StatusDescription = Base.GetStringArrayVal(mo, "StatusDescription");
                TimeBeforeRemoval = Base.GetTimeSpanVal(mo, "TimeBeforeRemoval");
                TimeOfLastStateChange = Base.GetDateTimeVal(mo, "TimeOfLastStateChange");
                TimeSubmitted = Base.GetDateTimeVal(mo, "TimeSubmitted");
                UniqueId = Base.GetStringVal(mo, "UniqueId");
            }
            catch (Exception ex)
            {
                Log.Except("StorageJobCimElement.Load() exception: {0}", ex.Message);
            }
        }

        public override string Dump()
        {
            // Prints only four fields, for example "Name=Repair PercentComplete=40 Status=OK
            // State=Running".
            return (string.Format("Name={0} PercentComplete={1} Status={2} State={3}", Name, PercentComplete, Status, State) + Environment.NewLine);
        }

        /// <summary>
        /// An empty array, like a null one, yields a one-item array holding Unknown, so callers can
        /// always index element 0. Otherwise each raw number is cast in place, so {2, 3} becomes
        /// {OK, Degraded}. A number with no member, such as 40, is kept as that number, because an
        /// enum cast does not check its range.
        /// </summary>
        static public OperationalStatusEnum[] GetOperationalStatus(ManagementObject mo, string fieldName)
        {
            OperationalStatusEnum[] resval = null;
            ushort[] opstats = Base.GetUInt16ArrayVal(mo, fieldName);
            if (opstats != null && opstats.Length > 0)
            {
                resval = new OperationalStatusEnum[opstats.Length];
                for (int i = 0; i < opstats.Length; i++)
                {
                    try
                    {
                        resval[i] = (OperationalStatusEnum)opstats[i];
                    }
                    catch (Exception ex)
                    {
                        Log.Except("Exception in StorageJobCimElement.GetOperationalStatus() name={0}: {1}. Unable to parse enum value {2}", fieldName, ex.Message, opstats[i]);
                        resval[i] = OperationalStatusEnum.Unknown;
                    }
                }
            }
            else
            {
                resval = new OperationalStatusEnum[1];
                resval[0] = OperationalStatusEnum.Unknown;
            }
            return resval;
        }

        static public JobTypeEnum GetJobType(ManagementObject mo, string fieldName)
        {
            // This is the pattern shared by the four single-value decoders: read the property as a
            // UInt16, cast it, and return Unknown without logging if the read throws. Here a raw 2
            // yields Rebuild.
            try
            {
                return (JobTypeEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return JobTypeEnum.Unknown;
            }
        }

        static public TimeFormatEnum GetTimeFormat(ManagementObject mo, string fieldName)
        {
            try
            {
                return (TimeFormatEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return TimeFormatEnum.Unknown;
            }
        }

        static public RecoveryActionEnum GetRecoveryAction(ManagementObject mo, string fieldName)
        {
            try
            {
                return (RecoveryActionEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return RecoveryActionEnum.Unknown;
            }
        }

        static public JobStateEnum GetJobState(ManagementObject mo, string fieldName)
        {
            try
            {
                // Follows the same read-and-cast pattern, so a raw 4 yields Running and a raw 7
                // yields Completed.
                return (JobStateEnum)Base.GetUInt16Val(mo, fieldName);
            }
            catch
            {
                return JobStateEnum.Unknown;
            }
        }
    }

    public class NORVENOR_StorageJob : CimElementList
    {
        static private string Namespace = "\\root\\WD_Technologies";
        static private string Class = "NORVENOR_StorageJob";
        /// <summary>
        /// Shared list for the NORVENOR_StorageJob class. GetInstance builds it once, with a second
        /// null check made under the lock.
        /// </summary>
        static private string Query = "Select * from " + Class;

        static NORVENOR_StorageJob _instance = null;
        static object lockObject = new object();

        static public NORVENOR_StorageJob GetInstance()  // Singelton
        {
            if (_instance == null)
            {
                lock (lockObject)
                {
                    if (_instance == null)
                        _instance = new NORVENOR_StorageJob();
                }
            }
            return _instance;
        }

        static public uint RequestStateChange(StorageJobCimElement job, StorageJobCimElement.JobRequestStateEnum reqstate)
        {
            // 99 is returned for a null job, for a job with no object behind it, or for any
            // exception during the call. Otherwise the result is the method's own ReturnValue.
            uint resval = 99;

            if (job == null || job.Object == null)
                return resval;

            try
            {
                // The parameter object has to be fetched from the instance first, because
                // InvokeMethod takes it with RequestedState filled in; Kill, for example, is sent
                // as 5.
                ManagementBaseObject inParams = job.Object.GetMethodParameters("RequestStateChange");

                // Fill in input parameter values
                inParams["RequestedState"] = (ushort)reqstate;

                // ReturnValue is unboxed straight to UInt32. A missing or differently typed value
                // therefore throws, and the catch leaves the result at 99.
                ManagementBaseObject outParams = job.Object.InvokeMethod("RequestStateChange", inParams, null);

                // Retrieve output values
                resval = (UInt32)outParams["ReturnValue"];
            }
            catch(Exception ex)
            {
                Log.Except("Exception in NORVENOR_StorageJob.RequestStateChange(): State={0}. {1}", reqstate.ToString(), ex.Message);
            }

            return resval;
        }

        public NORVENOR_StorageJob()
            : base(Namespace, Class)
        { }
    }
}
