/*
 * Holds two counts as strings for binding on the settings page. Each setter stores the value and
 * raises a change notification under its own property name, so bound controls refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace BSSDashboard
{
    public class SettingsPageViewModel : ViewModelBase
    {
        #region Members
        /// <summary>
        /// Both counts start as the text "1000" until a caller sets them.
        /// </summary>
        private String numberOfRemainingAdditionalSetupTasks = "1000";
        private String numberOfUpdates = "1000";
        #endregion
        
        #region Constructor
        public SettingsPageViewModel()
        {
        }
        #endregion

        #region Properties

        public String NumberOfRemainingAdditionalSetupTasks
        {
            get { return numberOfRemainingAdditionalSetupTasks; }
            
            set 
            { 
                numberOfRemainingAdditionalSetupTasks = value;
                OnPropertyChanged("NumberOfRemainingAdditionalSetupTasks");
            }
        }
        
        public String NumberOfUpdates
        {
            get { return numberOfUpdates; }
            
            set 
            { 
                numberOfUpdates = value;
                OnPropertyChanged("NumberOfUpdates");
            }
        }
 
        #endregion
    }
}
