using System.Collections.Generic;
using Microsoft.Win32;

namespace LanlaZa.DesignServiceApplication.Utils
{
    public class InternalProperties
    {
        private static InternalProperties _instance;

        private InternalProperties()
        {
            SuccessfulStatuses = new List<int>
            {
                0, 200, 201
            };

            RegistryKey key = Registry.CurrentUser.OpenSubKey(Consts.RegistryKeyFentaNor, true);

            // A missing key leaves all three switches false and ServerUrl null, while the success statuses are
            // already set.
            if (key == null)
                return;

            // Convert to bool
            LogLevelIsDebug = System.Convert.ToInt32(key.GetValue(Consts.RegistryKeyLogLevelDebug, 0)) != 0;
            DontOpenLink = System.Convert.ToInt32(key.GetValue(Consts.RegistryKeyDontOpenLink, 0)) != 0;
            KeepTempFolder = System.Convert.ToInt32(key.GetValue(Consts.RegistryKeyKeepTempFolder, 0)) != 0;
            ServerUrl = key.GetValue(Consts.RegistryKeyServerUrl) as string;
            key.Dispose();
        }

        public static InternalProperties GetInstance()
        {
            // The registry is read only on the first call; later registry changes are not seen
            // while the instance lives.
            return _instance ?? ( _instance = new InternalProperties());
        }

        public string Token { get; set; }
        public List<int> SuccessfulStatuses { get; }
        public bool LogLevelIsDebug { get; }
        public bool DontOpenLink { get; }
        public bool KeepTempFolder { get; }
        /// <summary>
        /// Server that every request goes to instead of the one in its URI; null when unset.
        /// </summary>
        public string ServerUrl { get; }
    }
}
