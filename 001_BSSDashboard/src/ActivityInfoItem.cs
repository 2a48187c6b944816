/*
 * Holds one activity row for binding: an ID, a description and a time, all as text, on top of the
 * network row fields and change notification it inherits. Each setter stores the value through
 * MakeEmptyStringIfNull and then raises PropertyChanged under the property's own name.
 */
using VelteDor;

namespace BSSDashboard
{
    public class ActivityInfoItem : NetworkInfoBaseItem
    {
        #region private members
        private string _ID = string.Empty;
        private string _Description = string.Empty;
        private string _Time = string.Empty;
        #endregion

        public ActivityInfoItem(string id, string description, string time)
        {
            ID = id;
            Description = description;
            Time = time;
        }
        public string ID { get { return _ID; } set { _ID = MakeEmptyStringIfNull(value); OnPropertyChanged("ID"); } }
        public string Description { get { return _Description; } set { _Description = MakeEmptyStringIfNull(value); OnPropertyChanged("Description"); } }
        public string Time { get { return _Time; } set { _Time = MakeEmptyStringIfNull(value); OnPropertyChanged("Time"); } }

        /// <summary>
        /// Both null and "" come back as string.Empty, so a bound view never receives null from
        /// these properties.
        /// </summary>
        private string MakeEmptyStringIfNull(string value) 
        { 
            if (!string.IsNullOrEmpty(value)) 
                return value; 
            return string.Empty; 
        }
    }
}
