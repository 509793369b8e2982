/*
 * Defines a step that turns auditing on or off for the organization, for one entity, or for both.
 * GetStepDescription appends one sentence per selected scope, then the session text. Run turns the
 * ACTION choice into a flag. Inside the Core.Utilities.Run callback it calls the organization
 * method and then the entity method, each only when its scope is selected.
 */
using System;
using System.Text;

using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps;

using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Core;



namespace AutoMate.Plugins.Crm.Activities.DynamicsCrm
{
    [ActivityMetadata(ResourceClass = typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource = "ActivityLabelDynamicsCrmEnableDisableAudit", TitleResource = "ActivityTitleDynamicsCrmEnableDisableAudit", CategoryResource = "CategoryAudit", KeywordsResource = "ActivityKeywordsDynamicsCrmEnableDisableAudit", HelpId = 1002105)]
    [Activity(Id = "enable_disable_audit", BelongsTo = typeof(DynamicsCrmAction), BinderType = typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.EnableDisableAuditBinder))]
    public class EnableDisableAuditActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            // ACTION falls back to Enable when absent. It is printed with ToString, so the text
            // shows the enum member name.
            AuditAction auditAction = p.GetEnum("ACTION", AuditAction.Enable);
            string Entity = p.GetString("ENTITY");

            // Both flags can be set, which gives two sentences; with neither set, only the session
            // text is returned.
            if (p.GetBoolean("AUDITORGANIZATION"))
                sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmEnableDisableAuditOrg, auditAction.ToString()));
            
            if (p.GetBoolean("AUDITENTITY"))
                sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmEnableDisableAuditEntity, auditAction.ToString(), Entity));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.EnableDisableAuditBinder)binder;
            // Any action other than Enable yields false, which disables auditing.
            bool flag = b.Action == AuditAction.Enable;
            // REntity is read only when entity auditing is selected. Otherwise entity stays null
            // and the callback never passes it on.
            String entity = b.bAuditEntity ? b.REntity : null;
            Core.Utilities.Run(b, context, client =>
            {
                if (b.bAuditOrganization)
                    client.EnableOrganizationAuditing(flag);
                if (b.bAuditEntity)
                    client.EnableEntityAuditing(entity, flag);
            });
        }
    }
}
