/*
 * Defines the step that lists records into a dataset. GetStepDescription formats the dataset name
 * and the entity with the session text. Run picks the column list and the query text according to
 * the query type, then passes Core.Utilities.Run a callback that stores the client's List result
 * under the dataset name.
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
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmListEntity", TitleResource="ActivityTitleDynamicsCrmListEntity", CategoryResource="CategoryEntity", KeywordsResource="ActivityKeywordsDynamicsCrmListEntity", HelpId=1002109)]
    [Activity(Id="list_entity", DefaultAttribute="QUERY", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.ListEntityBinder))]
    public class ListEntityActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            String entity = p.GetString("ENTITY");
            String resultDataSet = p.GetString("RESULTDATASET");

            // The dataset name is the first format argument and the entity the second, the reverse
            // of the other steps here, so the resource string's placeholders follow that order.
            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmListEntity, resultDataSet, entity));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.ListEntityBinder)binder;
            String entity = b.REntity, dataset = b.RDataset;
            // Columns apply only to an Expression query with SpecificColumns chosen, and query
            // text only to a FetchXml query; each is null otherwise. Example: FetchXml gives null
            // columns and b.Query, while Expression with SpecificColumns gives b.Columns and a
            // null query.
            String columns = b.QueryType == QueryType.Expression && b.ColumnType == ColumnType.SpecificColumns ? b.Columns : null;
            String query = b.QueryType == QueryType.FetchXml ? b.Query : null;
            Core.Utilities.Run(b, context, client => context.Datasets[dataset] = client.List(entity, b.QueryType, columns, query));
        }
    }
}
