/*
 * Defines the step that opens a named session. DescribeStep formats the session name and server
 * from the binder. Run builds a connection from the binder's settings and stores it in the
 * context's sessions under that name, which is the entry EndSessionActivity later disposes and
 * removes by the same name.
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
    [ActivityMetadata(ResourceClass = typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource = "ActivityLabelDynamicsCrmCreateSession", TitleResource = "ActivityTitleDynamicsCrmCreateSession", CategoryResource = "CategorySession", KeywordsResource = "ActivityKeywordsDynamicsCrmCreateSession", CreatesSession = true, HelpId = 1002102)]
    [Activity(Id = "create_session", BelongsTo = typeof(DynamicsCrmAction), BinderType = typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.CreateSessionBinder))]
    public class CreateSessionActivity : ActivityInfo
    {
        public override void DescribeStep(DescribeStepArgs args)
        {
            Binders.DynamicsCrm.CreateSessionBinder binder = args.Binder as Binders.DynamicsCrm.CreateSessionBinder;
            StringBuilder sb = args.Builder;
            
            String csName = binder.SessionName;
            String server = binder.Server;

            // Server is formatted as stored, not through the RServer check, so describing a step
            // with a blank server does not throw.
            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmCreateSession, csName, server));
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            // The binder is cast to CreateSessionBinder, so this step has to be given that binder
            // type.
            context.Sessions[binder.SessionName] = Core.Utilities.Connect((Binders.DynamicsCrm.CreateSessionBinder)binder);
        }
    }
}
