/*
 * Binds an attachment upload: source, MIME type, target entity and record ID, and the variable
 * that receives the result. Load reads all five keys after the inherited connection settings, and
 * Save writes each one back only when it is not empty. Four values have R-prefixed getters that
 * throw MissingRequiredParameterException when blank. MimeType has no such getter and is read only
 * through its plain property.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class UploadAttachmentBinder : ServerControlBinder
	{
		private string _Source;
		private string _MimeType;
		private string _Entity;
		private string _EntityId;
		private string _ResultVariable;

		private const string PSource = "SOURCE";
		private const string PMimeType = "MIMETYPE";
		private const string PEntity = "ENTITY";
		private const string PEntityId = "ID";
		private const string PResultVariable = "RESULTVARIABLE";

		public UploadAttachmentBinder()
		{
		}

		#region Public Properties
		public string Source
		{
			get { return _Source; }
			set { _Source = value; RaisePropertyChanged("Source"); }
		}

		/// <summary>
		/// Optional: there is no RMimeType check, so a missing MIMETYPE does not throw here.
		/// </summary>
		public string MimeType
		{
			get { return _MimeType; }
			set { _MimeType = value; RaisePropertyChanged("MimeType"); }
		}

		public string Entity
		{
			get { return _Entity; }
			set { _Entity = value; RaisePropertyChanged("Entity"); }
		}

		public string EntityId
		{
			get { return _EntityId; }
			set { _EntityId = value; RaisePropertyChanged("EntityId"); }
		}

		public string ResultVariable
		{
			get { return _ResultVariable; }
			set { _ResultVariable = value; RaisePropertyChanged("ResultVariable"); }
		}

		/// <summary>
		/// Blank here means null, empty or whitespace, a stricter test than the one Save uses.
		/// </summary>
		public string RSource
		{
			get
			{
				if (String.IsNullOrWhiteSpace(Source))
					throw new MissingRequiredParameterException(PSource);
				return Source;
			}
		}

		public string REntity
		{
			get
			{
				if (String.IsNullOrWhiteSpace(Entity))
					throw new MissingRequiredParameterException(PEntity);
				return Entity;
			}
		}

		public string REntityId
		{
			get
			{
				if (String.IsNullOrWhiteSpace(EntityId))
					throw new MissingRequiredParameterException(PEntityId);
				return EntityId;
			}
		}

		public string RResultVariable
		{
			get
			{
				if (String.IsNullOrWhiteSpace(ResultVariable))
					throw new MissingRequiredParameterException(PResultVariable);
				return ResultVariable;
			}
		}
		#endregion
	
		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			Source = p.GetString(PSource);
			MimeType = p.GetString(PMimeType);
			Entity = p.GetString(PEntity);
			EntityId = p.GetString(PEntityId);
			ResultVariable = p.GetString(PResultVariable);
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			// Save tests with IsNullOrEmpty rather than IsNullOrWhiteSpace, so a whitespace-only
			// value such as "  " is written, yet its R-prefixed getter would still throw on it.
			if(!String.IsNullOrEmpty(Source))
				p.Set(PSource, Source);
			if (!String.IsNullOrEmpty(MimeType))
				p.Set(PMimeType, MimeType);
			if (!String.IsNullOrEmpty(Entity))
				p.Set(PEntity, Entity);
			if (!String.IsNullOrEmpty(EntityId))
				p.Set(PEntityId, EntityId);
			if (!String.IsNullOrEmpty(ResultVariable))
				p.Set(PResultVariable, ResultVariable);
		}

		#endregion
	}
}
