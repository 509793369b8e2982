/*
 * Registers the Dynamics CRM action through its attributes, which give the resource-backed title,
 * description, keywords, help id, license data, tag and default List Entity activity.
 * DeclareExceptions keeps the base list and then adds generic parameter and variable errors,
 * followed by one ActivityException for each CrmErrors code, each paired with its resource
 * message. GetActivityOrder returns the twelve activity types in a fixed sequence.
 */
using System;
using System.Collections.Generic;
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using R = AutoMate.Resources.Plugins.Crm.R;


namespace AutoMate.Plugins.Crm.Actions
{
    /// <summary>
    /// Reads the older TIMOUT key as TIMEOUT, so the To value must stay equal to
    /// Parameters.ParamTimeout.
    /// </summary>
    [ParameterMap(From = "TIMOUT", To = "TIMEOUT")]
    [ActionMetadata(ResourceClass = typeof(R),
        TitleResource = "ActionTitleDynamicsCrm",
        DescriptionResource = "ActionDescriptionDynamicsCrm1",
        KeywordsResource = "ActionKeywordsDynamicsCrm",
        HelpId = 1002100,
        LicenseId = "513511D6-EA25-477B-85CC-62BAF93440BC",
        Category = ActionCategory.Web,
        LicenseNeeded = LicenseType.Subscription)]
    [Action(Tag = "amdynamicscrm",
        DefaultActivity = typeof(ListEntityActivity))]
    public class DynamicsCrmAction : ActionInfo
    {
        public override string CryptPassphrase => "CRYPT_PASSPHRASE_PLACEHOLDER";


        /// <summary>
        /// Calls the base method first, so its exceptions come before the CRM ones in the same
        /// list.
        /// </summary>
        public override void DeclareExceptions(IList<AutoMateException> exceptions)
        {
            base.DeclareExceptions(exceptions);
            exceptions.Add(new ActionNotSupportedException());
            exceptions.Add(new MissingRequiredParameterException());
            exceptions.Add(new VariableNotFoundException());
            exceptions.Add(new VariableUpdateException());

            // Each CrmErrors member has exactly one entry below. A new member needs its own line
            // and resource message, or no exception is declared for its code.
            exceptions.Add(new ActivityException(
                CrmErrors.FileNotExist, R.ErrorFileNotExist));
            exceptions.Add(new ActivityException(
                CrmErrors.FileAlreadyExist, R.ErrorFileAlreadyExist));
            exceptions.Add(new ActivityException(
                CrmErrors.TimeOut, R.ErrorTimeOut));
            exceptions.Add(new ActivityException(
                CrmErrors.AutoDiscoveryFailed, R.ErrorAutoDiscoveryFailed));

            // CrmFailed and Session use 31000 and 32000, far from the 28000 range of the file and
            // discovery errors above.
            exceptions.Add(new ActivityException(
                CrmErrors.CrmFailed, R.ErrorCrmFailed));
            exceptions.Add(new ActivityException(
                CrmErrors.Session, R.ErrorSession));
        }

        /// <summary>
        /// Builds a new array on each call. An activity type left out of this array has no place in
        /// the order.
        /// </summary>
        protected override Type[] GetActivityOrder()
        {
            return new[]
                {
                    typeof (CreateSessionActivity),
                    typeof (EndSessionActivity),
                    typeof (ListEntityActivity),
                    typeof (CreateEntityActivity),
                    typeof (UpdateEntityActivity),
                    typeof (DeleteEntityActivity),
                    typeof (GetEntityActivity),
                    typeof (UploadAttachmentActivity),
                    typeof (DownloadAttachmentActivity),
                    typeof (StartWorkflowActivity),
                    typeof (EnableDisableAuditActivity),
                    typeof (GetAuditDataActivity),
                };
        }
    }
}
