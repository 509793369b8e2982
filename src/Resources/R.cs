/*
 * The plug-in's user-visible texts, held as compile-time constants. They cover the action's name
 * and keywords, categories, each activity's label, title and keywords, the step description
 * formats, error messages and enum labels. Being const, each value is copied into any assembly
 * that uses it when that assembly is built, so a changed text reaches another assembly only after
 * that assembly is rebuilt. Utilities.GetSessionString fills ActivitySDSession only when the step
 * has a session, and gives an empty string otherwise. Because ActivitySDSession starts with a
 * space, it can be appended straight onto a description.
 */
namespace AutoMate.Resources.Plugins.Crm
{
    /// <summary>
    /// The plug-in's text resources. A step description's placeholders follow the order in which
    /// its activity passes the values.
    /// </summary>
    public static class R
    {
        /// <summary>
        /// Action-level name, one-sentence description and search keywords.
        /// </summary>
        public const string ActionTitleDynamicsCrm = "Dynamics CRM";
        public const string ActionDescriptionDynamicsCrm1 = "Works with the records, attachments, workflows and auditing of a Dynamics CRM server.";
        /// <summary>
        /// Keyword constants here and below are single comma-separated strings with no spaces after
        /// the commas.
        /// </summary>
        public const string ActionKeywordsDynamicsCrm = "dynamics,crm,entity,record,attachment,workflow,audit";

        /// <summary>
        /// Category names, each a single capitalized word used as it stands.
        /// </summary>
        public const string CategoryAttachment = "Attachment";
        public const string CategoryAudit = "Audit";
        public const string CategoryEntity = "Entity";
        public const string CategoryProcess = "Process";
        public const string CategorySession = "Session";

        /// <summary>
        /// Each activity has three texts: a short label, a longer title and a keyword list. They
        /// are named ActivityLabel, ActivityTitle or ActivityKeywords, then DynamicsCrm, then the
        /// activity's name. For example, ActivityTitleDynamicsCrmGetEntity.
        /// </summary>
        public const string ActivityLabelDynamicsCrmCreateSession = "Create session";
        public const string ActivityTitleDynamicsCrmCreateSession = "Create a Dynamics CRM session";
        public const string ActivityKeywordsDynamicsCrmCreateSession = "session,connect,open";
        /// <summary>
        /// The end session texts pair with the create session texts above.
        /// </summary>
        public const string ActivityLabelDynamicsCrmEndSession = "End session";
        public const string ActivityTitleDynamicsCrmEndSession = "End a Dynamics CRM session";
        public const string ActivityKeywordsDynamicsCrmEndSession = "session,close,end";
        /// <summary>
        /// The keywords mention fetchxml, matching the fetchXml argument that CrmClient.List takes
        /// alongside its query type.
        /// </summary>
        public const string ActivityLabelDynamicsCrmListEntity = "List entities";
        public const string ActivityTitleDynamicsCrmListEntity = "List the records of an entity";
        public const string ActivityKeywordsDynamicsCrmListEntity = "list,query,fetchxml,records";
        /// <summary>
        /// Create and update both take a list of attribute rows. The create description also names
        /// the variable that receives the new record's id.
        /// </summary>
        public const string ActivityLabelDynamicsCrmCreateEntity = "Create entity";
        public const string ActivityTitleDynamicsCrmCreateEntity = "Create a record";
        public const string ActivityKeywordsDynamicsCrmCreateEntity = "create,add,record";
        public const string ActivityLabelDynamicsCrmUpdateEntity = "Update entity";
        public const string ActivityTitleDynamicsCrmUpdateEntity = "Update a record";
        public const string ActivityKeywordsDynamicsCrmUpdateEntity = "update,change,record";
        /// <summary>
        /// Delete and get address one record, by entity name and record id.
        /// </summary>
        public const string ActivityLabelDynamicsCrmDeleteEntity = "Delete entity";
        public const string ActivityTitleDynamicsCrmDeleteEntity = "Delete a record";
        public const string ActivityKeywordsDynamicsCrmDeleteEntity = "delete,remove,record";
        public const string ActivityLabelDynamicsCrmGetEntity = "Get entity";
        public const string ActivityTitleDynamicsCrmGetEntity = "Get a record";
        public const string ActivityKeywordsDynamicsCrmGetEntity = "get,read,retrieve,record";
        /// <summary>
        /// The upload and download texts both speak of attachments and both list note and file as
        /// keywords.
        /// </summary>
        public const string ActivityLabelDynamicsCrmUploadAttachment = "Upload attachment";
        public const string ActivityTitleDynamicsCrmUploadAttachment = "Attach a file to a record";
        public const string ActivityKeywordsDynamicsCrmUploadAttachment = "upload,attachment,note,file";
        public const string ActivityLabelDynamicsCrmDownloadAttachment = "Download attachment";
        public const string ActivityTitleDynamicsCrmDownloadAttachment = "Save an attachment to a file";
        public const string ActivityKeywordsDynamicsCrmDownloadAttachment = "download,attachment,note,file";
        /// <summary>
        /// The title speaks of a record because CrmClient.RunWorkflow takes a record id along with
        /// the workflow id.
        /// </summary>
        public const string ActivityLabelDynamicsCrmStartWorkflow = "Start workflow";
        public const string ActivityTitleDynamicsCrmStartWorkflow = "Start a workflow on a record";
        public const string ActivityKeywordsDynamicsCrmStartWorkflow = "workflow,process,start";
        /// <summary>
        /// Enabling and disabling share one activity. Its step descriptions come in an organization
        /// form and an entity form, both taking Enable or Disable as {0}.
        /// </summary>
        public const string ActivityLabelDynamicsCrmEnableDisableAudit = "Enable or disable audit";
        public const string ActivityTitleDynamicsCrmEnableDisableAudit = "Enable or disable auditing";
        public const string ActivityKeywordsDynamicsCrmEnableDisableAudit = "audit,enable,disable";
        /// <summary>
        /// The audit records of one record go into a dataset, like the result of a get.
        /// </summary>
        public const string ActivityLabelDynamicsCrmGetAuditData = "Get audit records";
        public const string ActivityTitleDynamicsCrmGetAuditData = "Get the audit records of a record";
        public const string ActivityKeywordsDynamicsCrmGetAuditData = "audit,history,changes";

        /// <summary>{0} session name, {1} server.</summary>
        public const string ActivitySDDynamicsCrmCreateSession = "Create Dynamics CRM session \"{0}\" on server \"{1}\"";
        /// <summary>{0} session name.</summary>
        public const string ActivitySDDynamicsCrmEndSession = "End Dynamics CRM session \"{0}\"";
        /// <summary>{0} result dataset, {1} entity.</summary>
        public const string ActivitySDDynamicsCrmListEntity = "List the \"{1}\" records into dataset \"{0}\"";
        /// <summary>{0} entity, {1} result variable.</summary>
        public const string ActivitySDDynamicsCrmCreateEntity = "Create a \"{0}\" record and put its id into variable \"{1}\"";
        /// <summary>{0} entity, {1} record id.</summary>
        public const string ActivitySDDynamicsCrmUpdateEntity = "Update \"{0}\" record \"{1}\"";
        /// <summary>{0} entity, {1} record id.</summary>
        public const string ActivitySDDynamicsCrmDeleteEntity = "Delete \"{0}\" record \"{1}\"";
        /// <summary>{0} entity, {1} record id, {2} result dataset.</summary>
        public const string ActivitySDDynamicsCrmGetAuditData = "Get the audit records of \"{0}\" record \"{1}\" into dataset \"{2}\"";
        /// <summary>{0} entity, {1} record id, {2} result dataset.</summary>
        public const string ActivitySDDynamicsCrmGetEntity = "Get \"{0}\" record \"{1}\" into dataset \"{2}\"";
        /// <summary>{0} source file, {1} entity, {2} record id.</summary>
        public const string ActivitySDDynamicsCrmUploadAttachment = "Attach file \"{0}\" to \"{1}\" record \"{2}\"";
        /// <summary>{0} attachment id, {1} destination file.</summary>
        public const string ActivitySDDynamicsCrmDownloadAttachment = "Save attachment \"{0}\" to \"{1}\"";
        /// <summary>{0} workflow id.</summary>
        public const string ActivitySDDynamicsCrmStartWorkflow = "Start workflow \"{0}\"";
        /// <summary>{0} Enable or Disable.</summary>
        public const string ActivitySDDynamicsCrmEnableDisableAuditOrg = "{0} auditing for the organization. ";
        /// <summary>{0} Enable or Disable, {1} entity.</summary>
        public const string ActivitySDDynamicsCrmEnableDisableAuditEntity = "{0} auditing for entity \"{1}\". ";
        /// <summary>{0} session name; ends every step description that runs on a session.</summary>
        public const string ActivitySDSession = " (session \"{0}\")";

        /// <summary>
        /// Neither file message has a placeholder, so neither names the file it refers to.
        /// </summary>
        public const string ErrorFileNotExist = "The file does not exist.";
        public const string ErrorFileAlreadyExist = "The file already exists.";
        /// <summary>
        /// For a TimeoutException, Utilities.Guard appends a space and the exception's own message
        /// to this text.
        /// </summary>
        public const string ErrorTimeOut = "The Dynamics CRM server did not answer in time.";
        /// <summary>
        /// Used by Utilities.Connect only when auto-discovery is on and the failure is not a
        /// timeout. The exception's message follows after a space.
        /// </summary>
        public const string ErrorAutoDiscoveryFailed = "The organization could not be found through the discovery service.";
        /// <summary>
        /// Used for any other exception Guard catches that is not an AutoMateException, again
        /// followed by a space and the exception's message.
        /// </summary>
        public const string ErrorCrmFailed = "The Dynamics CRM operation failed.";
        /// <summary>{0} session name.</summary>
        public const string ErrorSession = "No Dynamics CRM session \"{0}\" is open.";

        /// <summary>
        /// Display texts for enum choices, one constant per label.
        /// </summary>
        public const string EnumLabelNone = "None";
        public const string EnumLabelActiveDirectory = "Active Directory";
        public const string EnumLabelFederation = "Federation";
        public const string EnumLabelLiveId = "Live ID";
        public const string EnumLabelOnlineFederation = "Online federation";
        /// <summary>
        /// Under ConnectionType.Session_Based, Utilities.Run reuses a named session from the run
        /// context and leaves it open. It does not connect and then close a client of its own.
        /// </summary>
        public const string EnumLabelSessionBased = "Session based";
    }
}
