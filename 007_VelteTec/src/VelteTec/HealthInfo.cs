using System;
using System.Collections.Generic;
using System.Management;
using VelteDor;
using WDEnclosure;
using WDSoftwareServicesLib;
using WDSystemConfig;

namespace VelteTec
{
    public class HealthInfo : BaseInfo
    {
        private object SensorInfoListLock = new object();
        private volatile HealthInfoListener _listenerThread = null;
        private List<SensorInfo> _sensorList = new List<SensorInfo>(); // Note that this only reflects the state at the time when LoadSensorProperties was called last, which should shortly before triggering a GatherInfo.

        public EventHandler<StatusChangeEventArg> SensorStatusChanged;

        /// <summary>
        /// This field is static and every constructor reassigns it, so all instances share one
        /// monitor.
        /// </summary>
        private static EnclosureMonitor monitor = null;

        //[Constructor]: Create and initialize a HealthInfo instance..
        public HealthInfo() : this(String.Empty, String.Empty, String.Empty) { }

        //[Constructor]: Create and initialize a HealthInfo instance..
        public HealthInfo(string remoteComputer, string username, string password) : base(remoteComputer, username, password) 
        {
            monitor = EnclosureMonitor.GetInstance();
        }

        /// <summary>
        /// This method is thread safe
        /// </summary>
        /// <returns></returns>
        public List<SensorInfo> GetSensorInfoList()
        {
            List<SensorInfo> returnedList = new List<SensorInfo>();
            lock (SensorInfoListLock)
            {
                foreach (SensorInfo si in _sensorList)
                {
                    // Callers get copies, so they can read and change entries without the lock and
                    // without touching the shared snapshot.
                    SensorInfo siCopy = new SensorInfo(si); 
                    returnedList.Add(siCopy);
                }
            }
            return returnedList;
        }

        // SensorStatusChangedEventHandler defines how sensor status changed event raised by WDEnclosure dll should be handled
        public void SensorStatusChangedEventHandler(object sender, StatusChangeEventArg arg)
        {
            RaiseSensorStatusChangedEvent(arg);
        }

        public void RaiseSensorStatusChangedEvent(StatusChangeEventArg arg)
        {
            // The delegate is copied to a local so a subscriber leaving between the null check and
            // the call cannot cause a null invocation.
            EventHandler<StatusChangeEventArg> sensorStatusChanged = SensorStatusChanged;
            // The snapshot is updated only when someone is subscribed; with no subscribers, status
            // changes are not recorded in _sensorList.
            if (sensorStatusChanged != null)
            {
                // lock keyword to guarantee the thread adding and removing item from list are mutually exclusive -- 
                lock (SensorInfoListLock)
                {
                    foreach (SensorInfo si in _sensorList)
                    {
                        // Serials are stored with TrimStart (see LoadSensorProperties), so the
                        // incoming serial is trimmed the same way; otherwise leading blanks would
                        // stop any match. Only the first matching entry is updated, and the event
                        // is still forwarded when nothing matches.
                        if (si.Type == arg.type && si.Id == arg.id && si.SerialNumber == arg.serialNumber.TrimStart())
                        {
                            si.Status = arg.status;
                            si.Value = arg.value;
                            break;
                        }

                    }
                }
                // Subscribers run outside the lock and get a copy of the argument, so handlers can
                // call GetSensorInfoList without blocking on this lock.
                sensorStatusChanged(this, new StatusChangeEventArg(arg));
            }
        }

        public void SensorInfoChangedEventHandler(object sender, EventArgs arg)
        {
            RaiseInfoChanged();
        }

        public override void RaiseInfoChanged()
        {
            EventHandler<BaseInfoChangeEventArgs> infoChanged = InfoChanged;
            if (infoChanged != null)
            {
                // The snapshot is rebuilt before subscribers are notified, so a handler that reads
                // GetSensorInfoList sees the new data. With no subscribers, nothing is reloaded.
                LoadSensorProperties();
                infoChanged(this, new BaseInfoChangeEventArgs(this));
            }
        }

        public void StartListening()
        {
            _listenerThread = new HealthInfoListener(this);
            _listenerThread.Start();
            // Handlers are attached before OnStart, so events raised while monitoring starts reach
            // this instance.
            monitor.SensorStatusChanged += this.SensorStatusChangedEventHandler;
            monitor.SensorInfoChanged += this.SensorInfoChangedEventHandler;
            monitor.OnStart();
        }

        public void StopListening()
        {
            if (_listenerThread != null)
            {
                _listenerThread.Stop();
                _listenerThread = null;
            }
            // Handlers are detached before OnStop, so no events reach this instance after it has
            // stopped listening.
            monitor.SensorStatusChanged -= this.SensorStatusChangedEventHandler;
            monitor.SensorInfoChanged -= this.SensorInfoChangedEventHandler;
            monitor.OnStop();
        }

        // Load --Sets what items are to be monitored based on the Config file and the Systems capabilities. 
        public override void Load()
        {
            monitor.ResetMonitorItemCount(ItemType.ItemType_Sensor, null);
            monitor.LoadMonitoredItems();
        }

        public override void Dispose()
        {
            // Disposing detaches this instance from the shared monitor. Without this, the monitor
            // would keep the instance reachable through its handlers.
            StopListening();
        }

        /// <summary>
        /// Based on the HA Library, each sensor has a count associate with it. This count points to the number of
        /// Items (such as Fan or temperature sensors) available for that particular sensory type (1 sensor could have mulitple fans
        /// within its area. Example: Fan 1 and Fan 2.)
        /// </summary>
        public void LoadSensorProperties()
        {
            Log.Debug("HealthInfo.LoadSensorProperties");
            try
            {
                // Clearing and refilling happen under one lock, so readers never see a half-built
                // list. A SystemException during the fill is logged, and the list keeps only the
                // entries added so far.
                lock (SensorInfoListLock)
                {
                    if (_sensorList == null)
                    {
                        _sensorList = new List<SensorInfo>();
                    }
                    else
                    {
                        _sensorList.Clear();
                    }
                    foreach (MonitoredItem curMonitoredItem in monitor.monitoredItems)
                    {
                        EnclosureItem curEnclosureItem;
                        // Monitored items that have no physical entry or no Sensor add nothing to
                        // the list.
                        if (monitor.physicalItems.TryGetValue(curMonitoredItem.name, out curEnclosureItem) && curEnclosureItem.Sensor != null)
                        {
                            for (int i = 0; i < curEnclosureItem.ItemInfoList.Count; i++)
                            {
                                //ItemInfoList is a vector to store all available Items for a particular sensor 
                                //i.e. If for an EBOD, one sensory type is Fan. Then this vector will have entries for all the fans available 
                                //from Fan[1] onwards and their Model and Location (both optional). In addition to collecting these items 
                                //SensorInfo class will store the current value and status for each of these Fans. This is done on a regular interval
                                //with every HW event that changes these values.

                                SensorInfo currentSensor = new SensorInfo();
                                currentSensor.Name = curEnclosureItem.ItemInfoList[i].Name;
                                currentSensor.Type = curEnclosureItem.Sensor.GetSensorType();
                                currentSensor.Id = curEnclosureItem.ItemInfoList[i].Id;
                                currentSensor.Value = curEnclosureItem.ItemInfoList[i].CurrentValue;
                                currentSensor.Status = curEnclosureItem.ItemInfoList[i].CurrentStatus;
                                currentSensor.SerialNumber = curEnclosureItem.ItemInfoList[i].SerialNumber.TrimStart();
                                currentSensor.Model = curEnclosureItem.ItemInfoList[i].Model;
                                _sensorList.Add(currentSensor);
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public string Dump()
        {
            string output = String.Empty;
            lock (SensorInfoListLock)
            {
                foreach (SensorInfo si in _sensorList)
                {
                    // Writes one line per sensor. Model and Serial are appended only when they are
                    // non-empty.
                    output += String.Format("Name={0} Type={1} Id={2} Value={3} Status={4}", si.Name, si.Type, si.Id, si.Value, si.Status);
                    if( !String.IsNullOrEmpty(si.Model))
                        output += String.Format(" Model={0}", si.Model);
                    if (!String.IsNullOrEmpty(si.SerialNumber))
                        output += String.Format(" Serial={0}", si.SerialNumber);
                    output += Environment.NewLine;
                }
            }
            return output;
        }
    }

    public class SensorInfo
    {
        private string _name;
        private int _id;
        private EnclosureComponentStatus _status;
        private ItemType _type;
        private int _value;
        private string _model;
        private string _serialNumber;

        public string Name { get { return _name; } set { _name = value; } }
        public int Id { get { return _id; } set { _id = value; } }
        public EnclosureComponentStatus Status { get { return _status; } set { _status = value; } }
        public ItemType Type { get { return _type; } set { _type = value; } }
        public int Value { get { return _value; } set { _value = value; } }
        public string Model { get { return _model; } set { _model = value; } }
        public string SerialNumber { get { return _serialNumber; } set { _serialNumber = value; } }

        /// <summary>
        /// Strings default to empty rather than null, so Dump and serial matching never see null
        /// from a default-built entry.
        /// </summary>
        public SensorInfo()
       {
           this.Name = String.Empty;
           this.Id = 0;
           this.Status = EnclosureComponentStatus.ENCLOSURE_COMPONENT_UNKNOWN;
           this.Type = ItemType.ItemType_Unknown;
           this.Value = 0;
           this.Model = String.Empty;
           this.SerialNumber = String.Empty;
       }
        public SensorInfo (SensorInfo si)
        {
            this.Name = si.Name;
            this.Id = si.Id;
            this.Status = si.Status;
            this.Type = si.Type;
            this.Value = si.Value;
            this.Model = si.Model;
            this.SerialNumber = si.SerialNumber;
        }
    }

}
