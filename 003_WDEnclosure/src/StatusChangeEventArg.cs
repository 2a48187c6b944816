using System;

namespace WDEnclosure
{
    /// <summary>
    /// It is our event argument. It indicates target enclosure item changed
    /// in status and notify whichever interested
    /// </summary>
    public class StatusChangeEventArg : System.EventArgs
    {
        /// <summary>
        /// Lower-case property names are part of this type's public surface; renaming them breaks
        /// listeners that read them.
        /// </summary>
        public string name { get; set; }
        public int id { get; set; }
        public WDSystemConfig.ItemType type { get; set; }
        public int value { get; set; }
        public EnclosureComponentStatus status { get; set; }
        public string data { get; set; }
        public string model { get; set; }
        public string serialNumber { get; set; }

        /// <summary>
        /// Initialize EventArgument with given value.
        /// </summary>
        /// <param name="name">Enclosure item name</param>
        /// <param name="id">Enclosure item ID, which is index in enclosure component array</param>
        /// <param name="type">Enclosure item type</param>
        /// <param name="value">Current enclosure item sensor value</param>
        /// <param name="status">Current enclosure item status</param>
        /// <param name="serialNumber"> serial number of the sensor</param>
        /// <param name="data">details information</param>
        /// <param name="model">Model of the sensor</param>
        public StatusChangeEventArg(string name, int id, WDSystemConfig.ItemType type, int value,
                                    EnclosureComponentStatus status, string model, string serialNumber, string data)
        {
            this.name = name;
            this.id = id;
            this.type = type;
            this.value = value;
            this.status = status;
            this.serialNumber = serialNumber;
            this.model = model;
            this.data = data;
        }

        /// <summary>
        /// Copy the given parameter to a new object
        /// </summary>
        /// <param name="arg">Event argument</param>
        public StatusChangeEventArg(StatusChangeEventArg arg) : this(arg.name, arg.id, arg.type, arg.value,
                        arg.status, arg.model, arg.serialNumber, arg.data)
        {

        }
    }
}
