/*
 * Helpers shared across the extension. They map design-service statuses to host status ids and
 * display text, read settings into credential and proxy objects, guard order actions, open links,
 * and keep the last sign-in. A stored sign-in is tied to the credentials it was made with:
 * SaveAuthResults writes a hash of them next to the token and location id. GetAuthResults returns
 * null once the settings page holds different credentials. Storage goes through the host's
 * settings service and is skipped when that service is absent.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DesignServiceApplication.HttpServices.Models;
using LanlaZa.DesignServiceApplication.Integration.Models;

namespace LanlaZa.DesignServiceApplication.Utils
{
    internal static class Utilities
    {
        /// <summary>
        /// The host's custom status id of a design-service status; Guid.Empty for a status without one.
        /// </summary>
        public static Guid DsStatusToInternal(DesignServiceStatus status)
        {
            // Consts holds the ids as strings, and they are parsed only after a status has
            // matched. A value the switch does not list falls to null.
            var id = status switch
            {
                DesignServiceStatus.pending => Consts.DsOrderStatusPending,
                DesignServiceStatus.predesign => Consts.DsOrderStatusPredesign,
                DesignServiceStatus.sent_for_design => Consts.DsOrderStatusSentForDesign,
                DesignServiceStatus.design_in_progress => Consts.DsOrderStatusDesignInProgress,
                DesignServiceStatus.rush_design => Consts.DsOrderStatusRushDesign,
                DesignServiceStatus.redesign => Consts.DsOrderStatusRedesign,
                DesignServiceStatus.hold_released => Consts.DsOrderStatusHoldReleased,
                DesignServiceStatus.on_hold => Consts.DsOrderStatusOnHold,
                DesignServiceStatus.needs_approval => Consts.DsOrderStatusNeedsApproval,
                DesignServiceStatus.sent_for_approval => Consts.DsOrderStatusSentForApproval,
                DesignServiceStatus.ready_for_download => Consts.DsOrderStatusReadyForDownload,
                DesignServiceStatus.sent_to_manufacturer => Consts.DsOrderStatusSentToManufacturer,
                DesignServiceStatus.at_manufacturer => Consts.DsOrderStatusAtManufacturer,
                DesignServiceStatus.shipped => Consts.DsOrderStatusShipped,
                DesignServiceStatus.manufacturing_hold => Consts.DsOrderStatusManufacturingHold,
                DesignServiceStatus.cancelled => Consts.DsOrderStatusCancelled,
                DesignServiceStatus.complete => Consts.DsOrderStatusComplete,
                DesignServiceStatus.closed => Consts.DsOrderStatusClosed,
                _ => null
            };
            // An undefined enum value, such as one cast from a number, yields Guid.Empty instead
            // of a parse.
            return id == null ? Guid.Empty : Guid.Parse(id);
        }

        /// <summary>
        /// The text shown for a design-service status.
        /// </summary>
        public static string DsStatusDescription(DesignServiceStatus status) => status switch
        {
            DesignServiceStatus.pending => ResourceStrings.DsOrderStatusPending,
            DesignServiceStatus.predesign => ResourceStrings.DsOrderStatusPredesign,
            DesignServiceStatus.sent_for_design => ResourceStrings.DsOrderStatusSentForDesign,
            DesignServiceStatus.design_in_progress => ResourceStrings.DsOrderStatusDesignInProgress,
            DesignServiceStatus.rush_design => ResourceStrings.DsOrderStatusRushDesign,
            DesignServiceStatus.redesign => ResourceStrings.DsOrderStatusRedesign,
            DesignServiceStatus.hold_released => ResourceStrings.DsOrderStatusHoldReleased,
            DesignServiceStatus.on_hold => ResourceStrings.DsOrderStatusOnHold,
            DesignServiceStatus.needs_approval => ResourceStrings.DsOrderStatusNeedsApproval,
            DesignServiceStatus.sent_for_approval => ResourceStrings.DsOrderStatusSentForApproval,
            DesignServiceStatus.ready_for_download => ResourceStrings.DsOrderStatusReadyForDownload,
            DesignServiceStatus.sent_to_manufacturer => ResourceStrings.DsOrderStatusSentToManufacturer,
            DesignServiceStatus.at_manufacturer => ResourceStrings.DsOrderStatusAtManufacturer,
            DesignServiceStatus.shipped => ResourceStrings.DsOrderStatusShipped,
            DesignServiceStatus.manufacturing_hold => ResourceStrings.DsOrderStatusManufacturingHold,
            DesignServiceStatus.cancelled => ResourceStrings.DsOrderStatusCancelled,
            DesignServiceStatus.complete => ResourceStrings.DsOrderStatusComplete,
            DesignServiceStatus.closed => ResourceStrings.DsOrderStatusClosed,
            _ => status.ToString()
        };

        /// <summary>
        /// The version string has all four parts, as in 1.2.0.0.
        /// </summary>
        public static string GetPluginVersion() => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// An image embedded under Resources.
        /// </summary>
        public static Image GetResourceImage(string resourceName) =>
            Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Consts).Namespace + ".Resources." + resourceName));

        /// <summary>
        /// An order action runs only with a platform context and with user name and password on the
        /// settings page; otherwise the user is told why.
        /// </summary>
        public static bool CanRunOrderAction(IContext platformContext)
        {
            var settings = DesignServiceApplicationSettings.Instance;
            // The context is checked first, so a missing context is reported even when the
            // credentials are also empty.
            var message = platformContext == null ? ResourceStrings.NoContext
                : string.IsNullOrEmpty(settings.UserName) || string.IsNullOrEmpty(settings.Password) ? ResourceStrings.FillOptionsDescription
                : null;
            if (message == null) return true;

            MessageBox.Show(message, ResourceStrings.ApplicationName);
            return false;
        }

        /// <summary>
        /// Open the uri in the browser unless the registry switch DontOpenLink is set.
        /// </summary>
        public static void OpenLink(string uri)
        {
            // When the switch is set, the method returns without opening anything.
            if (InternalProperties.GetInstance().DontOpenLink) return;
            try
            {
                // Any failure to start the process is only logged, so the caller carries on.
                Process.Start(uri);
            }
            catch (Exception e)
            {
                Logger.Log.Error($"Can't open {uri}", e);
            }
        }

        /// <summary>
        /// The proxy values that the settings took from the host's environment.
        /// </summary>
        public static ProxySettings GetProxySettings()
        {
            var settings = DesignServiceApplicationSettings.Instance;
            // The values are returned as they are, empty ones included; nothing is checked here.
            return new ProxySettings(settings.ProxyUrl, settings.ProxyUser, settings.ProxyPass);
        }

        /// <summary>
        /// The credentials entered on the settings page.
        /// </summary>
        public static AuthenticationCredentials GetAuthCredentials()
        {
            var settings = DesignServiceApplicationSettings.Instance;
            return new AuthenticationCredentials(settings.UserName, settings.Password);
        }

        /// <summary>
        /// The token and location id stored by the last sign-in; null when none is stored or the
        /// credentials changed since.
        /// </summary>
        public static AuthenticationResults GetAuthResults()
        {
            // Without a settings service nothing can be read, so the result is the same as having
            // no stored sign-in.
            var settingsSvc = DesignServiceApplicationSettings.Instance.SettingsSvc;
            if (settingsSvc == null) return null;

            var token = settingsSvc.GetValue(Consts.OptionKeyToken);
            var location = settingsSvc.GetValue(Consts.OptionKeyLocation);
            // Changing the user name or password on the settings page changes the hash. The stored
            // token is then ignored and a new sign-in is needed.
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(location)
                || settingsSvc.GetValue(Consts.OptionKeyLastCredentialsHash) != GetCredentialsHash(GetAuthCredentials()))
                return null;
            return new AuthenticationResults(token, location);
        }

        /// <summary>
        /// Store the results of a sign-in with the hash of its credentials; nulls clear them.
        /// </summary>
        public static void SaveAuthResults(AuthenticationCredentials credentials, AuthenticationResults authResults)
        {
            var settingsSvc = DesignServiceApplicationSettings.Instance.SettingsSvc;
            if (settingsSvc == null) return;

            // With null results, the null-conditional turns both values into null, which is how
            // sign-out clears them.
            settingsSvc.SetValue(Consts.OptionKeyToken, authResults?.Token);
            settingsSvc.SetValue(Consts.OptionKeyLocation, authResults?.LocationId);
            // The hash is computed from the credentials passed in, not from the ones on the
            // settings page.
            settingsSvc.SetValue(Consts.OptionKeyLastCredentialsHash, credentials == null ? null : GetCredentialsHash(credentials));
        }

        private static string GetCredentialsHash(AuthenticationCredentials credentials)
        {
            using (var sha = SHA256.Create())
            {
                // The newline keeps the two parts apart: "a" with "bc" hashes "a\nbc", while "ab"
                // with "c" hashes "ab\nc".
                var bytes = Encoding.UTF8.GetBytes(credentials.UserName + "\n" + credentials.Password);
                // A SHA-256 digest is 32 bytes, which Base64 turns into a 44-character string.
                return Convert.ToBase64String(sha.ComputeHash(bytes));
            }
        }
    }
}
