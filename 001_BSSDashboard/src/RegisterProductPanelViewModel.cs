/*
 * Exposes one command that opens the product registration dialog modally. The command is created
 * the first time it is read and is always executable, because RegisterProductEnabled returns true.
 */
using System;
using System.Windows.Input;
using VelteTec;

namespace BSSDashboard
{
    public class RegisterProductPanelViewModel : ViewModelBase
    {
        #region Members

        protected ICommand registerProductCommand;

        #endregion
        #region Constructor
        public RegisterProductPanelViewModel()
        {
        }

        #endregion
       
        #region Update Implementations

        /// <summary>
        /// ShowDialog blocks until the registration dialog closes, and its result is ignored here.
        /// </summary>
        public void OnRegisterProduct()
        {
                RegisterProductDialog dlg = new RegisterProductDialog();

                dlg.ShowDialog();
        }
        #endregion
        #region External Properties

        public Boolean RegisterProductEnabled
        {
           get {
                return true;
            }
        }
        #endregion
        #region Commands

        public System.Windows.Input.ICommand RegisterProductCommand
        {
            get
            {
                if (registerProductCommand == null)
                {
                    // The command is built once and cached in the field, so repeated reads of the
                    // property return the same instance. Execution holds a lock on this view model
                    // while the dialog is open.
                    registerProductCommand = new RelayCommand(param => { lock (this) { this.OnRegisterProduct(); } },
                    param => this.RegisterProductEnabled);
                }
                return registerProductCommand;
            }
        }

        #endregion
    }
}
