namespace BSSDashboard
{
    /// <summary>
    /// One NIC team: its name, teaming mode and status. Mode starts as Static, and TeamStatus
    /// starts at the enum's default value until it is set.
    /// </summary>
    public class NICTeamsBaseItem : NetworkInfoBaseItem
    {
        private VelteDor.TeamStatusType teamStatus;
        private string name               = string.Empty;
        private VelteDor.TeamingModeType teamMode            = VelteDor.TeamingModeType.Static;

        public NICTeamsBaseItem()
        {
        }

        public string Name
        {
            get { return this.name; }

            set
            {
                this.name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public VelteDor.TeamingModeType Mode
        {
            get { return teamMode; }

            set
            {
                teamMode = value;
                OnPropertyChanged("Mode");
            }
        }

        public VelteDor.TeamStatusType TeamStatus
        {
            get { return teamStatus; }

            set
            {
                teamStatus = value;
                OnPropertyChanged("TeamStatus");
            }
        }

    }
}
