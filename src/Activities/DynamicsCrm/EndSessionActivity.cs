/*
 * Defines the step that closes a named session. GetStepDescription formats the session name taken
 * from the parameters. Run disposes the session stored under the binder's session name and then
 * deletes that name from the context's sessions.
 */
using System;

using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps;

using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Core;



namespace AutoMate.Plugins.Crm.Activities.DynamicsCrm
{
    [ActivityMetadata(ResourceClass = typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource = "ActivityLabelDynamicsCrmEndSession", TitleResource = "ActivityTitleDynamicsCrmEndSession", CategoryResource = "CategorySession", KeywordsResource = "ActivityKeywordsDynamicsCrmEndSession", HelpId = 1002106)]
    [Activity(Id = "end_session", BelongsTo = typeof(DynamicsCrmAction), BinderType = typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.EndSessionBinder))]
    public class EndSessionActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            string SessionName = this.Action.GetSessionName(p);

            return String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmEndSession, SessionName);
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            // Disposal comes before removal. If the lookup or Dispose throws, Remove is not
            // reached and the entry stays in the table.
            Core.Utilities.GetSession(context, binder.SessionName).Dispose();
            context.Sessions.Remove(binder.SessionName);
        }
    }
}
