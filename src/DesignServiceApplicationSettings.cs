/*
 * Holds the extension's user settings as a lazily created singleton. Initialization looks up the
 * host's settings service. Only when the settings UI service is present does it build the field
 * list, hand each field to the UI, register the log-in, log-out and about actions, and copy the
 * host's proxy settings. The typed properties read values through GetValue, which searches that
 * field list by name, so without the UI branch every lookup throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.DentalManager.ExtensionAPI;
using LanlaZa.DentalManager.ExtensionAPI.Enums;
using LanlaZa.DentalManager.ExtensionAPI.Framework;
using LanlaZa.DentalManager.ExtensionAPI.Services;
using LanlaZa.DesignServiceApplication.Settings;

namespace LanlaZa.DesignServiceApplication
{
    public class DesignServiceApplicationSettings : ExtensionApplicationSettings
    {
        private static DesignServiceApplicationSettings _instance;
        public readonly List<SettingsField> Fields;

        public IApplicationSettingsService SettingsSvc { get; private set; }

        public static DesignServiceApplicationSettings Instance => _instance ?? (_instance = new DesignServiceApplicationSettings());

        private DesignServiceApplicationSettings()
        {
            Fields = new List<SettingsField>();
        }

        public override void InitializeApp(IContext platformContext)
        {
            // Cleared first so a service or fields from an earlier initialization are not kept
            // when the lookup below fails.
            SettingsSvc = null;
            Fields.Clear();

            base.InitializeApp(platformContext);

            if (PlatformContext?.GetService(typeof(IApplicationSettingsService).GUID) is IApplicationSettingsService settingsService)
                SettingsSvc = settingsService;

            if (PlatformContext?.GetService(typeof(ISettingsUIService).GUID) is ISettingsUIService settingsUIService)
            {
                //  --------------------------------------------------- Settings - basic ---------------------------------------------------
                Fields.Add(new SettingsField(Consts.OptionKeyUserName, ResourceStrings.DisplayKeyUserName, SettingsFieldType.Text, true));
                Fields.Add(new SettingsField(Consts.OptionKeyPassword, ResourceStrings.DisplayKeyPassword, SettingsFieldType.Password, true));
                Fields.Add(new MaxDegreeOfParallelismSettingsField());

                // The UI receives the same field instances that GetValue and SetFieldValue later
                // look up.
                foreach (var field in Fields)
                    settingsUIService.AddSettingsField(field);

                //  --------------------------------------------------- Settings - actions ---------------------------------------------------
                settingsUIService.RegisterAction(new SettingsActionLogIn());
                settingsUIService.RegisterAction(new SettingsActionLogOut());
                settingsUIService.RegisterAction(new SettingsActionShowAboutInfo());

                // Proxy values are read only inside the settings-UI branch. Because initialization
                // does not clear them, they keep earlier values when either service is missing.
                if (PlatformContext?.GetService(typeof(IEnvironmentService).GUID) is IEnvironmentService environmentService)
                {
                    environmentService.GetProxySettings(out var proxyUrl, out var proxyUser, out var proxyPass);
                    ProxyUrl = proxyUrl;
                    ProxyUser = proxyUser;
                    ProxyPass = proxyPass;
                }
            }
        }

        /// <summary>
        /// Only the service reference is dropped; Fields and the proxy values remain until the next
        /// InitializeApp.
        /// </summary>
        public override void FinalizeApp() => SettingsSvc = null;

        public string UserName => GetValue(Consts.OptionKeyUserName);

        public string Password => GetValue(Consts.OptionKeyPassword);

        public uint MaxDegreeOfParallelism
        {
            get
            {
                // Falls back to 3 when the stored text is not a valid unsigned number, such as abc
                // or -1, then caps the result at twice the processor count: with 8 processors, a
                // setting of 20 yields 16 and 5 stays 5.
                uint maxDegreeOfParallelism = uint.TryParse(GetValue(Consts.MaxDegreeOfParallelism), out var result) ? result : 3;
                var maxValue = (uint)(Environment.ProcessorCount * 2);
                return maxDegreeOfParallelism > maxValue ? maxValue : maxDegreeOfParallelism;
            }
        }

        public string ProxyUrl { get; private set; }

        public string ProxyUser { get; private set; }

        public string ProxyPass { get; private set; }

        public string GetValue(string fieldName)
        {
            return GetField(fieldName).Value;
        }

        public void SetFieldValue(string fieldName, string value)
        {
            var field = GetField(fieldName);
            field.Value = value;
        }

        private SettingsField GetField(string fieldName)
        {
            // Uses exact, case-sensitive name matching, and the first match wins. A missing name
            // throws KeyNotFoundException with that name rather than returning null, so GetValue
            // and SetFieldValue both fail on unknown keys.
            var field = Fields.FirstOrDefault(x => x.Name == fieldName);
            if (field == null)
            {
                throw new KeyNotFoundException(fieldName);
            }
            return field;
        }
    }
}
