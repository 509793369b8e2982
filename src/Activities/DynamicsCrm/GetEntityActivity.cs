/*
 * Defines the step that fetches one record into a dataset. GetStepDescription formats ENTITY, ID
 * and RESULTDATASET with the session text. Run works out which columns to request and passes
 * Core.Utilities.Run a callback that stores the client's Get result under the dataset name.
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
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmGetEntity", TitleResource="ActivityTitleDynamicsCrmGetEntity", CategoryResource="CategoryEntity", KeywordsResource="ActivityKeywordsDynamicsCrmGetEntity", HelpId=1002108)]
    [Activity(Id="get_entity", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.GetEntityBinder))]
    public class GetEntityActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            String entity = p.GetString("ENTITY");
            String id = p.GetString("ID");
            String resultDataSet = p.GetString("RESULTDATASET");

            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmGetEntity, entity, id, resultDataSet));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.GetEntityBinder)binder;
            String entity = b.REntity, id = b.REntityId, dataset = b.RDataset;
            // A column list goes to the client only when SpecificColumns is chosen. Example:
            // ColumnType SpecificColumns passes b.Columns; any other ColumnType passes null, so
            // text left in Columns from an earlier choice is ignored.
            String columns = b.ColumnType == ColumnType.SpecificColumns ? b.Columns : null;
            Core.Utilities.Run(b, context, client => context.Datasets[dataset] = client.Get(entity, id, columns));
        }
    }
}
