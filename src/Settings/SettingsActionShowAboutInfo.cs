/*
 * Settings-page button that opens the About dialog modally. The using block disposes the form once
 * the dialog is closed.
 */
using LanlaZa.DentalManager.ExtensionAPI.Actions;
using LanlaZa.DesignServiceApplication.Forms;

namespace LanlaZa.DesignServiceApplication.Settings
{
    /// <summary>
    /// Settings button that shows the About dialog.
    /// </summary>
    public class SettingsActionShowAboutInfo : ISettingsAction
    {
        public string Caption => ResourceStrings.BtnCaptionAbout;

        public void Execute()
        {
            using (var form = new AboutForm())
                form.ShowDialog();
        }
    }
}
