/*
 * Holds the fixed values the extension shares and has no behaviour of its own. It includes the
 * keys for stored options and registry entries, the service addresses, and the field names used in
 * token requests, request headers and service responses. It also holds resource names, two numeric
 * response codes and the order status identifiers. Every member is a compile-time constant except
 * the two byte arrays, which are static readonly fields.
 */
namespace LanlaZa.DesignServiceApplication
{
    internal static class Consts
    {
        public const string AppInternalName = "DesignCenter";
        public const string SiteOptionId = "DesignCenterFentaNor";

        /// <summary>
        /// Several of these option keys contain spaces and mixed case, so any lookup must use this
        /// exact text.
        /// </summary>
        public const string OptionKeyUserName = "FentaNor username";
        public const string OptionKeyPassword = "Password";
        public const string MaxDegreeOfParallelism = "MaxDegreeOfParallelism";
        public const string OptionKeyProxyUrl = "Proxy server URL";
        public const string OptionKeyProxyUser = "Proxy server user name";
        public const string OptionKeyProxyPassword = "Proxy server password";
        public const string OptionKeyToken = "token";
        public const string OptionKeyLocation = "location";
        public const string OptionKeyLastCredentialsHash = "LastCredentialsHash";

        /// <summary>
        /// The leading dot matches the form that Path.GetExtension returns, so the two can be
        /// compared directly without adding or trimming a dot.
        /// </summary>
        public const string ZipExt = ".zip";
        public const string DownloadFolderName = "ExportData";

        /// <summary>
        /// This is a verbatim string, so the backslash separates subkey names instead of starting
        /// an escape sequence.
        /// </summary>
        public const string RegistryKeyFentaNor = @"Software\FentaNor";
        public const string RegistryKeyLogLevelDebug = @"LogLevelIsDebug";
        public const string RegistryKeyDontOpenLink = @"DontOpenLink";
        public const string RegistryKeyKeepTempFolder = @"KeepTempFolder";
        /// <summary>
        /// Server (scheme, host and port) that replaces the one of every service address when set.
        /// </summary>
        public const string RegistryKeyServerUrl = @"ServerUrl";

        /// <summary>
        /// Static readonly fixes only the array reference. Any code in the assembly can overwrite
        /// the elements of this 32-byte array and of the 64-byte array below, and every later
        /// reader sees that change.
        /// </summary>
        public static readonly byte[] DsAuthCommonClientId = new byte[32];

        public static readonly byte[] DsAuthCommonClientSecret = new byte[64];

        /// <summary>
        /// This is the token endpoint, and it takes the form fields named by the DsAuth constants
        /// further down.
        /// </summary>
        public const string DesignServiceContourAuthUrl = "https://auth.designservice.example/oauth2/token";
        public const string DesignServiceServerUrl = "https://portal.designservice.example/orders/pending";
        public const string DesignServiceConnectUrl = "https://api.designservice.example/api/dental_system/v1/connect";
        public const string DesignServiceOrdersUrl = "https://api.designservice.example/api/dental_system/v1/orders";
        public const string DesignServiceOrderStorageUrl = "https://api.designservice.example/api/dental_system/v1/signed_link";

        /// <summary>
        /// These names and values follow the OAuth 2.0 token request form, with grant_type set to
        /// client_credentials plus client_id, client_secret and scope; username and password are
        /// extra fields beside them.
        /// </summary>
        public const string DsAuthKeyClientId = "client_id";
        public const string DsAuthKeyClientSecret = "client_secret";
        public const string DsAuthKeyGrantType = "grant_type";
        public const string DsAuthValueGrantType = "client_credentials";
        public const string DsAuthKeyScope = "scope";
        public const string DsAuthValueScope = "dental-api/all";
        public const string DsAuthKeyUsername = "username";
        public const string DsAuthKeyPassword = "password";
        /// <summary>
        /// These are request-side names. The texts access_token and key also appear among the
        /// response names below, but as separate constants, so editing one side leaves the other
        /// unchanged.
        /// </summary>
        public const string DsHeaderKeyToken = "access_token";
        public const string DsHeaderKeyLocationId = "location_id";
        public const string DsHeaderKeyFilename = "filename";
        public const string DsHeaderKeyStorageKey = "key";
        public const string DsHeaderKeySource = "source";

        public const string DsResponseKeyStatus = "status";
        public const string DsResponseKeyError = "error";
        public const string DsResponseKeyMessage = "message";
        public const string DsResponseKeyToken = "access_token";
        public const string DsResponseKeyLocationId = "location_id";
        public const string DsResponseKeyStorageSignedLink = "signed_link";
        public const string DsResponseKeyStorageKey = "key";
        public const string DsResponseKeyDownloadLink = "url";

        /// <summary>
        /// The leading dot makes this a suffix to join after a name prefix rather than a complete
        /// resource name.
        /// </summary>
        public const string ResourceNameAboutInfo = ".Resources.AboutInfo.rtf";

        public const string DownloadButtonResourceName = "3SDesignServiceDownload.png";
        public const string UploadButtonResourceName = "3SDesignServiceUpload.png";

        public const int ResponseCodeCantSendCheckoutOrder = 42;
        public const int ResponseCodeCantSendOrderInStatus = 43;

        /// <summary>
        /// There are eighteen status identifiers in GUID text form. All share the first four groups
        /// and differ only in the last, which counts from 1 to 12 in hexadecimal (1 to 18 in
        /// decimal). The letters A to F are upper case, so an ordinal comparison with lower-case
        /// GUID text would not match.
        /// </summary>
        public const string DsOrderStatusPending            = "53746174-7573-4944-0000-000000000001";
        public const string DsOrderStatusPredesign          = "53746174-7573-4944-0000-000000000002";
        public const string DsOrderStatusSentForDesign      = "53746174-7573-4944-0000-000000000003";
        public const string DsOrderStatusDesignInProgress   = "53746174-7573-4944-0000-000000000004";
        public const string DsOrderStatusRushDesign         = "53746174-7573-4944-0000-000000000005";
        public const string DsOrderStatusRedesign           = "53746174-7573-4944-0000-000000000006";
        public const string DsOrderStatusHoldReleased       = "53746174-7573-4944-0000-000000000007";
        public const string DsOrderStatusOnHold             = "53746174-7573-4944-0000-000000000008";
        public const string DsOrderStatusNeedsApproval      = "53746174-7573-4944-0000-000000000009";
        public const string DsOrderStatusSentForApproval    = "53746174-7573-4944-0000-00000000000A";
        public const string DsOrderStatusReadyForDownload   = "53746174-7573-4944-0000-00000000000B";
        public const string DsOrderStatusSentToManufacturer = "53746174-7573-4944-0000-00000000000C";
        public const string DsOrderStatusAtManufacturer     = "53746174-7573-4944-0000-00000000000D";
        public const string DsOrderStatusShipped            = "53746174-7573-4944-0000-00000000000E";
        public const string DsOrderStatusManufacturingHold  = "53746174-7573-4944-0000-00000000000F";
        public const string DsOrderStatusCancelled          = "53746174-7573-4944-0000-000000000010";
        public const string DsOrderStatusComplete           = "53746174-7573-4944-0000-000000000011";
        public const string DsOrderStatusClosed             = "53746174-7573-4944-0000-000000000012";
    }
}
