/*
 * Defines the step that reads audit history for a record into a dataset. GetStepDescription
 * formats ENTITY, ID and RESULTDATASET with the session text. Run captures the entity, record id
 * and dataset name from its binder. It then passes Core.Utilities.Run a callback that stores the
 * client's GetAuditRecords result in the context's datasets under that name.
 */
using System;
using System.Text;

using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps.Lists;

using AutoMate.Utilities.Helpers;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Core;



namespace AutoMate.Plugins.Crm.Activities.DynamicsCrm
{
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmGetAuditData", TitleResource="ActivityTitleDynamicsCrmGetAuditData", CategoryResource="CategoryAudit", KeywordsResource="ActivityKeywordsDynamicsCrmGetAuditData", HelpId=1002107)]
    [Activity(Id="get_audit_records", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.GetAuditDataBinder))]
    public class GetAuditDataActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            String Entity = p.GetString("ENTITY");
            String Id = p.GetString("ID");
            String ResultDataSet = p.GetString("RESULTDATASET");

            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmGetAuditData, Entity, Id, ResultDataSet));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.GetAuditDataBinder)binder;
            String entity = b.REntity, id = b.REntityId, dataset = b.RDataset;
            // The dataset slot is written only after GetAuditRecords returns, so a failing call
            // leaves any earlier dataset of that name in place.
            Core.Utilities.Run(b, context, client => context.Datasets[dataset] = client.GetAuditRecords(entity, id));
        }
    }
}
