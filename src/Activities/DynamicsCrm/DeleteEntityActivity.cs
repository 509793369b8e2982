/*
 * Defines the delete-entity step. GetStepDescription formats the ENTITY and ID parameters with the
 * session text. Run captures the entity name and record id from its binder and passes
 * Core.Utilities.Run a callback that deletes that record through the client it is handed.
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
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmDeleteEntity", TitleResource="ActivityTitleDynamicsCrmDeleteEntity", CategoryResource="CategoryEntity", KeywordsResource="ActivityKeywordsDynamicsCrmDeleteEntity", HelpId=1002103)]
    [Activity(Id="delete_entity", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.DeleteEntityBinder))]
    public class DeleteEntityActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            String Entity = p.GetString("ENTITY");
            String id = p.GetString("ID");

            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmDeleteEntity, Entity, id));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.DeleteEntityBinder)binder;
            // Both values are captured before Core.Utilities.Run is called, so the callback closes
            // over plain strings rather than the binder's properties.
            String entity = b.REntity, id = b.REntityId;
            Core.Utilities.Run(b, context, client => client.Delete(entity, id));
        }
    }
}
