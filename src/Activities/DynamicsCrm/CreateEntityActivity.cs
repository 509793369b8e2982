/*
 * Defines the create-entity step. GetStepDescription formats the ENTITY and RESULTVARIABLE
 * parameters and appends the session text. Run reads checked values from its binder and gives
 * Core.Utilities.Run a callback that creates the record through the client it is handed, then
 * stores the returned value in the named variable.
 */
using System;
using System.Collections.Generic;
using AutoMate.Plugins.Crm.Constructs;
using System.Text;

using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps.Lists;

using AutoMate.Utilities.Helpers;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Core;



namespace AutoMate.Plugins.Crm.Activities.DynamicsCrm
{
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmCreateEntity", TitleResource="ActivityTitleDynamicsCrmCreateEntity", CategoryResource="CategoryEntity", KeywordsResource="ActivityKeywordsDynamicsCrmCreateEntity", HelpId=1002101)]
    [Activity(Id="create_entity", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.CreateEntityBinder))]
    public class CreateEntityActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            String Entity = p.GetString("ENTITY");
            String ResultVariable = p.GetString("RESULTVARIABLE");

            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmCreateEntity, Entity, ResultVariable));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.CreateEntityBinder)binder;
            // Both values are read before the callback, so a blank entity or variable name throws
            // MissingRequiredParameterException before Core.Utilities.Run is reached.
            String entity = b.REntity, variable = b.RResultVariable;
            // The attributes are copied into a new List for the client. The variable is assigned
            // only after Create returns.
            Core.Utilities.Run(b, context, client => context.Variables[variable] = client.Create(entity, new List<AttributeConstruct>(b.Attribute)));
        }
    }
}
