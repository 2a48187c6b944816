/*
 * Turns controller alert indications into entries of a shared activity list. The base listener is
 * built with the single alert query, and each delivered indication reaches RaiseEvent. RaiseEvent
 * checks for an EventID and maps that ID to a job class through GetLSIEventObj. When the ID falls
 * in a known range and the indication carries a Message, it inserts a new ActivityJobInfo at the
 * front of the info's Activities, then tells the info of a change while its list holds any entry.
 * Query timeouts are dropped silently, and other management errors are logged.
 */
using VelteDor;
using System.Management;
using WDSoftwareServicesLib;
using System;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using TransLayer;

namespace VelteTec
{
    public class ActivityInfoListener : BaseInfoListener
    {
        /// <summary>
        /// The controller's event indications (EventID, Message, IndicationTime); RaiseEvent reads
        /// IndicationList[0] for the namespace of the job classes.
        /// </summary>
        private static IndicationQuery[] IndicationList =
            {
                new IndicationQuery("\\root\\lsimr13", "LSIESG_AlertIndication")
            };
        private ActivityInfo _info = null;
        public ActivityInfoListener(ActivityInfo info) : base(IndicationList)
        {            
            // In this class the info object is only written by inserting into Activities and read
            // to raise its change event.
            _info = info;
        }


        protected override void RaiseEvent(ManagementBaseObject eventArg)
        {
            Log.Debug(LogEventID.TransInfo, "Activity: " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            try
            {
                ManagementBaseObject eventObj = eventArg;
                if (eventObj != null)
                {
                    // Job classes are queried in the same namespace the indication query uses.
                    ManagementScope scope = Cim.GetScope(IndicationList[0].Namespace);
                    Log.Debug("*** {0} Indication received : {1} ***", IndicationList[0].Query, eventObj.GetText(TextFormat.Mof));
                    ActivityJobInfo j = new ActivityJobInfo();
                    // Get Job that we have the indication for
                    if (eventObj.GetPropertyValue("EventID") != null)
                    {
                        // Only whether the result is null matters here. Non-null means the EventID
                        // parsed and fell in one of the job ranges, and the searcher's rows are
                        // not read.
                        ManagementObjectSearcher EventObjs = GetLSIEventObj((String)(eventObj["EventID"]), scope);
                        if (EventObjs != null)
                        {
                            if (eventObj.GetPropertyValue("Message") != null)
                            {
                                j.JobNum = "";   // we have an indication missing this field
                                j.EventID = (String)(eventObj.GetPropertyValue("EventID"));
                                j.Description = (String)(eventObj.GetPropertyValue("Message"));
                                j.Status = "";    // we have an indication missing this field
                                // IndicationTime is a DMTF datetime string, converted here to a
                                // DateTime.
                                j.StartTime = ManagementDateTimeConverter.ToDateTime((String)(eventObj["IndicationTime"]));
                                Log.Debug("*** Adding to list.  Description '{0}' ***", j.Description);
                                // Inserting at index 0 keeps the newest activity first.
                                _info.Activities.Insert(0, j);
                            }
                            else
                            {
                                Log.Debug("*** No Message value for this indication. ***");
                            }
                        }
                        else
                        {
                            Log.Debug("*** No LSI Jobs objs detected. ***");
                        }
                    }
                    else
                    {
                        Log.Debug("*** No EventID detected. ***");
                    }
                }
                // This runs even when nothing was added in this call, so any indication raises the
                // change once the list is non-empty.
                if (_info.Activities.Count > 0)
                    _info.RaiseInfoChanged(); 
            }
            catch (ManagementException e)
            {
                // Timeouts are treated as normal while waiting, so only other status codes are
                // logged.
                if (e.ErrorCode != ManagementStatus.Timedout)
                    Log.Except("Management exception waiting for a [{0}] indication to timeout : {1}", IndicationList[0].Query, e.Message);
            }

        }

        // EventID is a String that can be parsed to an int
        // The LSI event IDs are contigious ranges.  EventID is used as the index into the ranges and the method that is
        //  invoked to get the right class object
        private ManagementObjectSearcher GetLSIEventObj(String EventID, ManagementScope scope)
        {
            String query = null;
            // The value stays -1 when parsing fails, which matches no range, so the method returns
            // null.
            int eventID = -1;
            try
            {
                eventID = Convert.ToInt32(EventID);
            }
            catch (SystemException e)
            {
                Log.Except("GetLSIEventObj: Exception {0}", e.Message);
            }
            // Ranges are inclusive. For example, EventID "100" falls in 98 to 107 and selects the
            // rebuild job class, while "73" matches no range and yields null.
            if ((eventID >= 46) && (eventID <= 53))
            {
                query = "LSIESG_BackgroundInitializationJob";
            }
            else if ((eventID >= 54) && (eventID <= 66))
            {
                query = " LSIESG_CheckConsistencyJob";
            }
            else if ((eventID >= 67) && (eventID <= 72))
            {
                query = "LSIESG_ForegroundInitializationJob";
            }
            else if ((eventID >= 74) && (eventID <= 80))
            {
                query = "LSIESG_LdReconstructionJob";
            }
            else if ((eventID >= 98) && (eventID <= 107))
            {
                query = "LSIESG_PdRebuildJob";
            }
            else if ((eventID >= 420) && (eventID <= 429))
            {
                query = "LSIESG_PdSecureEraseJob";
            }

            // The searcher is returned whenever a class was chosen, even if the enumeration below
            // threw.
            ManagementObjectSearcher searcher = null;
            if (query != null)
            {
                try
                {
                    searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM " + query));
                    // Enumerating Get runs the query, and each object is only logged.
                    foreach (ManagementObject lsiObj in searcher.Get())
                    {
                        Log.Debug("***GetLSIEventObj: Objects for {0} Job : {1} ***", query, lsiObj.GetText(TextFormat.Mof));
                    }
                }
                catch(SystemException e)
                {
                    Log.Except("GetLSIEventObj exception: {0}", e.Message);
                }
            }

            return searcher;
        }
    }


}
