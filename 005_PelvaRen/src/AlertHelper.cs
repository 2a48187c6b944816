/*
 * Turns monitor findings into alerts held by NORVENOR_Alert. InitializeAlertStrings registers a
 * title and description per alert id. MakeAlert reads them back through AlertStringList to build
 * the caption and message. MakePDAlert and MakeVDAlert add one formatted line per physical or
 * virtual disk. MaybeRaiseAlert and MaybeClearAlert look at the stored alert first, so repeating a
 * call with the same text changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteDor;
using WDSoftwareServicesLib;
using WDSystemHealthAlertResource;

namespace PelvaRen
{
    /// <summary>
    /// Builds the monitors' alerts (title and description from the alert strings, followed by one
    /// line per drive or volume) and raises or clears them through NORVENOR_Alert.
    /// </summary>
    public class AlertHelper
    {
        /// <summary>
        /// Puts this product's localized titles and descriptions into the loaded alert strings.
        /// </summary>
        public static void InitializeAlertStrings()
        {
            // Each id string here is the key MakeAlert later passes to GetCaption and GetMessage.
            AlertStringList.SetStrings("WDDriveFailedAlert", Alerts.WDDriveFailureAlertTitle, Alerts.WDDriveFailureAlertDescription);
            AlertStringList.SetStrings("WDDriveImminentFailureAlert", Alerts.WDDriveImminentFailureAlertTitle, Alerts.WDDriveImminentFailureAlertDescription);
            AlertStringList.SetStrings("WDDriveOverTempAlert", Alerts.WDDriveOverTempAlertTitle, Alerts.WDDriveOverTempAlertDescription);
            AlertStringList.SetStrings("WDBlacklistedDriveAlert", Alerts.WDBlacklistedDriveAlertTitle, Alerts.WDBlacklistedDriveAlertDescription);
            AlertStringList.SetStrings("WDUnsupportedDriveAlert", Alerts.WDUnsupportedDriveAlertTitle, Alerts.WDUnsupportedDriveAlertDescription);
            AlertStringList.SetStrings("WDSupportedDriveAlert", Alerts.WDSupportedDriveAlertTitle, Alerts.WDSupportedDriveAlertDescription);
            AlertStringList.SetStrings("WDBootDrive0SizeFailureAlert", Alerts.WDBootDrive0SizeFailureAlertTitle, Alerts.WDBootDrive0SizeFailureAlertDescription);
            AlertStringList.SetStrings("WDBootDrive1SizeFailureAlert", Alerts.WDBootDrive1SizeFailureAlertTitle, Alerts.WDBootDrive1SizeFailureAlertDescription);
            AlertStringList.SetStrings("WDVolumeDegradedAlert", Alerts.WDVolumeDegradedAlertTitle, Alerts.WDVolumeDegradedAlertDescription);
            AlertStringList.SetStrings("WDVolumeRebuildAlert", Alerts.WDVolumeRebuildAlertTitle, Alerts.WDVolumeRebuildAlertDescription);
            AlertStringList.SetStrings("WDVolumeVerifyAlert", Alerts.WDVolumeVerifyAlertTitle, Alerts.WDVolumeVerifyAlertDescription);
            AlertStringList.SetStrings("WDVolumeMigrateAlert", Alerts.WDVolumeMigrateAlertTitle, Alerts.WDVolumeMigrateAlertDescription);
            AlertStringList.SetStrings("WDBootVolumeDegradedAlert", Alerts.WDBootVolumeDegradedAlertTitle, Alerts.WDBootVolumeDegradedAlertDescription);
            AlertStringList.SetStrings("WDBootVolumeRebuildAlert", Alerts.WDBootVolumeRebuildAlertTitle, Alerts.WDBootVolumeRebuildAlertDescription);
            AlertStringList.SetStrings("WDBootVolumeVerifyAlert", Alerts.WDBootVolumeVerifyAlertTitle, Alerts.WDBootVolumeVerifyAlertDescription);
            AlertStringList.SetStrings("WDBootVolumeMigrateAlert", Alerts.WDBootVolumeMigrateAlertTitle, Alerts.WDBootVolumeMigrateAlertDescription);
            AlertStringList.SetStrings("WDNoNetworkConnectionAlert", Alerts.WDNoNetworkConnectionAlertTitle, Alerts.WDNoNetworkConnectionAlertDescription);
            AlertStringList.SetStrings("WDEthernetLinkDisconnectedAlert", Alerts.WDEthernetLinkDisconnectedAlertTitle, Alerts.WDEthernetLinkDisconnectedAlertDescription);
        }

        public static AlertCimElement MakePDAlert(string source, string id, List<PhysicalDiskCimElement> pds)
        {
            // Select is deferred, so a failing Trim or Format runs inside MakeAlert's try and
            // yields null. A null list throws from Select here, before MakeAlert runs.
            return MakeAlert(source, id, pds.Select(pd => String.Format(Alerts.WDDriveText, pd.Model.Trim(), pd.SerialNumber)));
        }

        public static AlertCimElement MakeVDAlert(string source, string id, List<VirtualDiskCimElement> vds)
        {
            return MakeAlert(source, id, vds.Select(vd => String.Format(Alerts.WDRaidText, vd.FriendlyName)));
        }

        /// <summary>
        /// The message is the alert's description followed by one line per item; null when the
        /// text cannot be built.
        /// </summary>
        protected static AlertCimElement MakeAlert(string source, string id, IEnumerable<string> items)
        {
            try
            {
                AlertCimElement alert = new AlertCimElement();
                alert.AlertID = id;
                alert.Source = source;
                alert.Caption = AlertStringList.GetCaption(id);
                // Example: description D with two disks gives D, newline, line one, newline, line
                // two. An empty list gives D followed by a single trailing newline.
                alert.Message = AlertStringList.GetMessage(id) + Environment.NewLine + String.Join(Environment.NewLine, items);
                return alert;
            }
            catch (Exception e)
            {
                Log.Except("Failed to make alert {0}: {1}", id, e.Message);
                // Callers receive null instead of the exception.
                return null;
            }
        }

        /// <summary>
        /// Raises the alert when it is absent; one whose message changed is removed and raised
        /// again, so its text follows the current drives.
        /// </summary>
        public static void MaybeRaiseAlert(AlertCimElement alert)
        {
            AlertCimElement current = NORVENOR_Alert.GetAlert(alert.AlertID);
            // Only the message is compared, with current-culture rules, so a change of caption or
            // source alone does not re-raise.
            if (current != null && String.Compare(alert.Message, current.Message, StringComparison.CurrentCulture) != 0)
            {
                // The stored alert is removed and raised anew rather than edited in place.
                NORVENOR_Alert.RemoveAlert(alert.AlertID);
                current = null;
            }

            if (current == null)
            {
                Log.Info("Raising alert {0}", alert.AlertID);
                NORVENOR_Alert.RaiseAlert(alert);
            }
        }

        public static void MaybeClearAlert(string id)
        {
            // Clearing an alert that is not present does nothing and logs nothing.
            if (NORVENOR_Alert.GetAlert(id) != null)
            {
                Log.Info("Clearing alert {0}", id);
                NORVENOR_Alert.RemoveAlert(id);
            }
        }
    }
}
