/*
 * Defines the step that saves an attachment to a local file. GetStepDescription formats the ID and
 * DESTINATION parameters with the session text. Run first checks the destination path, then passes
 * Core.Utilities.Run a callback that downloads the attachment with that id to that path.
 */
using System;
using System.IO;
using System.Text;

using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps;

using AutoMate.Utilities.Helpers;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Core;


namespace AutoMate.Plugins.Crm.Activities.DynamicsCrm
{
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmDownloadAttachment", TitleResource="ActivityTitleDynamicsCrmDownloadAttachment", CategoryResource="CategoryAttachment", KeywordsResource="ActivityKeywordsDynamicsCrmDownloadAttachment", HelpId=1002104)]
    [Activity(Id="download_attachment", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.DownloadAttachmentBinder))]
    public class DownloadAttachmentActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            String id = p.GetString("ID");
            String destination = p.GetString("DESTINATION");

            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmDownloadAttachment, id, destination));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.DownloadAttachmentBinder)binder;
            String id = b.REntityId, destination = b.RDestination;
            // An existing file stops the step with CrmErrors.FileAlreadyExist unless overwrite is
            // set, and the check comes before any client call. Example: the destination exists and
            // bOverwrite is false, so the step throws; with bOverwrite true it goes on to
            // download.
            if (File.Exists(destination) && !b.bOverwrite)
                throw new ActivityException(CrmErrors.FileAlreadyExist, AutoMate.Resources.Plugins.Crm.R.ErrorFileAlreadyExist);
            Core.Utilities.Run(b, context, client => client.DownloadAttachment(id, destination));
        }
    }
}
