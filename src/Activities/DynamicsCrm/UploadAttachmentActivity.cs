/*
 * Defines the step that attaches a local file to a record. GetStepDescription formats SOURCE,
 * ENTITY and ID with the session text. Run checks that the source file exists, then passes
 * Core.Utilities.Run a callback that uploads the file with the binder's MIME type and stores the
 * client's result in the result variable.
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
    [ActivityMetadata(ResourceClass=typeof(AutoMate.Resources.Plugins.Crm.R), LabelResource="ActivityLabelDynamicsCrmUploadAttachment", TitleResource="ActivityTitleDynamicsCrmUploadAttachment", CategoryResource="CategoryAttachment", KeywordsResource="ActivityKeywordsDynamicsCrmUploadAttachment", HelpId=1002112)]
    [Activity(Id="upload_attachment", BelongsTo=typeof(DynamicsCrmAction), BinderType=typeof(AutoMate.Plugins.Crm.Binders.DynamicsCrm.UploadAttachmentBinder))]
    public class UploadAttachmentActivity : ActivityInfo
    {
        public override string GetStepDescription(AmlParam p)
        {
            StringBuilder sb = new StringBuilder();

            // These reads pass false as a second argument to GetString, unlike the description
            // methods of the other steps.
            String source = p.GetString("SOURCE", false);
            String entity = p.GetString("ENTITY", false);
            String id = p.GetString("ID", false);

            sb.Append(String.Format(AutoMate.Resources.Plugins.Crm.R.ActivitySDDynamicsCrmUploadAttachment, source, entity, id));

            sb.Append(Core.Utilities.GetSessionString(p, this.Action));

            return sb.ToString();
        }

        public override void Run(GenericBinder binder, IContext context)
        {
            var b = (Binders.DynamicsCrm.UploadAttachmentBinder)binder;
            String source = b.RSource, entity = b.REntity, id = b.REntityId, variable = b.RResultVariable;
            // A missing source file stops the step with CrmErrors.FileNotExist before
            // Core.Utilities.Run, so no client call is made for it.
            if (!File.Exists(source))
                throw new ActivityException(CrmErrors.FileNotExist, AutoMate.Resources.Plugins.Crm.R.ErrorFileNotExist);
            // UploadAttachment takes the record id before the entity name, the opposite of the
            // order in which they are captured above.
            Core.Utilities.Run(b, context, client => context.Variables[variable] = client.UploadAttachment(source, b.MimeType, id, entity));
        }
    }
}
