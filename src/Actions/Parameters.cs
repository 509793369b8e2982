/*
 * Gathers the string keys that name each step parameter, together with three defaults held as
 * text. Steps store these keys, so changing a value stops those steps from matching it, as the
 * existing TIMEOUT comment shows.
 */
namespace AutoMate.Plugins.Crm.Actions 
{
    /// <summary>
    /// Holds only constants, so nothing here needs an instance.
    /// </summary>
    public class Parameters
    {
        public const string ParamProvider = "PROVIDER";

        public const string ParamProtocol = "PROTOCOL";
        public const string ParamServer = "SERVER";
        public const string ParamUsername = "USERNAME";
        public const string ParamPassword = "PASSWORD";
        public const string ParamDomainName = "DOMAIN";

        public const string ParamOrganization = "ORGANIZATION";
        public const string ParamAuditOrganization = "AUDITORGANIZATION";
        public const string ParamAuditEntity = "AUDITENTITY";

        public const string ParamDiscoveryUri = "DISCOVERYURI";
        public const string ParamOrganizationUri = "ORGANIZATIONURI";
        public const string ParamHomeRealmUri = "HOMEREALMURI";

        public const string ParamAuthType = "AUTHTYPE";

        /// <summary>
        /// Older steps store the key spelled "TIMOUT"; the action class maps it to "TIMEOUT" when a
        /// step is loaded, so this value and that map must change together.
        /// </summary>
        public const string ParamTimeout = "TIMEOUT";

        public const string ParamResultVariable = "RESULTVARIABLE";

        /// <summary>
        /// The dataset key's value is RESULTDATASET, not DATASET, unlike its constant name.
        /// </summary>
        public const string ParamDataset = "RESULTDATASET";

        public const string ParamProxyType = "PROXYTYPE";
        public const string ParamProxyPort = "PROXYPORT";
        public const string ParamProxyServer = "PROXYSERVER";
        /// <summary>
        /// The proxy user key is PROXYUSERNAME, whereas the plain user key is USERNAME.
        /// </summary>
        public const string ParamProxyUser = "PROXYUSERNAME";
        public const string ParamProxyPassword = "PROXYPASSWORD";

        public const string ParamAutoDiscover = "AUTODISCOVER";

        public const string ParamColumns = "COLUMNS";

        public const string ParamQueryType = "QUERYTYPE";
        public const string ParamQuery = "QUERY";

        public const string ParamEntity = "ENTITY";
        /// <summary>
        /// The entity id key is the short "ID", unlike the longer names of the other keys.
        /// </summary>
        public const string ParamEntityId = "ID";

        public const string ParamSource = "SOURCE";
        public const string ParamMimeType = "MIMETYPE";

        public const string ParamWorkflowId = "WORKFLOWID";

        public const string ParamDestination = "DESTINATION";
        public const string ParamOverwrite = "OVERWRITE";

        public const string ParamSiteName = "SITENAME";

        public const string ParamNotes = "NOTES";
        public const string ParamAction = "ACTION";

        /// <summary>
        /// The defaults are strings, not numbers: a 120 timeout and proxy port 808 are held as the
        /// text "120" and "808".
        /// </summary>
        public const string Default_Timeout = "120";
        /// <summary>
        /// Must equal the member name of AuthProviderType.LiveId exactly, because this default is
        /// that name as text rather than its "live_id" Parameter.
        /// </summary>
        public const string Default_AuthType = "LiveId";
        public const string Default_ProxyPort = "808";
    }
}
