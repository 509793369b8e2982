/*
 * Defines the step that runs a workflow against a record. GetStepDescription formats only the
 * WORKFLOWID parameter with the session text. Run captures the workflow id, record id and result
 * variable from its binder and passes Core.Utilities.Run a callback that stores the client's
 * RunWorkflow result in that variable.
 */
using System;
using System.Text;

using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps;

using AutoMate.Utilities.Helpers;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Core;


namespace AutoMate.Plugins.Crm.Activities.DynamicsCrm
{
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmStartWorkflow", TitleResource="ActivityTitleDynamicsCrmStartWorkflow", CategoryResource="CategoryProcess", KeywordsResource="ActivityKeywordsDynamicsCrmStartWorkflow", HelpId=1002110)]
    [Activity(Id="start_workflow", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.StartWorkflowBinder))]
    public class StartWorkflowActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            // The record id and the result variable do not appear in the description; only the
            // workflow id is shown.
            String WorkflowId = p.GetString("WORKFLOWID");

            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmStartWorkflow, WorkflowId));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.StartWorkflowBinder)binder;
            String workflowId = b.RWorkflowId, id = b.REntityId, variable = b.RResultVariable;
            // The variable is assigned only after RunWorkflow returns, so a failing call leaves it
            // unchanged.
            Core.Utilities.Run(b, context, client => context.Variables[variable] = client.RunWorkflow(workflowId, id));
        }
    }
}
