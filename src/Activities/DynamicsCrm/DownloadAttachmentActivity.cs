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
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmDownloadAttachment", TitleResource="ActivityTitleDynamicsCrmDownloadAttachment", CategoryResource="CategoryAttachment", KeywordsResource="ActivityKeywordsDynamicsCrmDownloadAttachment", HelpId=1002104)]
    [Activity(Id="download_attachment", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.DownloadAttachmentBinder))]
    public class DownloadAttachmentActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            String id = p.GetString("ID");
            String destination = p.GetString("DESTINATION");

            // The format is filled with the attachment id and then the destination.
            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmDownloadAttachment, id, destination));

            // The session text is appended after the main sentence.
            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

    }
}
