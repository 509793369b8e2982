/*
 * Binds the attachment ID, destination and overwrite flag of a download action to the action's AML
 * parameters. Load reads all three after the inherited connection settings. Save writes ID and
 * DESTINATION only when they are not blank, but always writes OVERWRITE. REntityId and
 * RDestination require the two strings by throwing MissingRequiredParameterException with the
 * parameter key.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class DownloadAttachmentBinder : ServerControlBinder
	{
		private string _EntityId;
		private string _Destination;
		private bool _bOverwrite;

		private const string PEntityId = "ID";
		private const string PDestination = "DESTINATION";
		private const string POverwrite = "OVERWRITE";

		public DownloadAttachmentBinder()
		{
		}

		#region Public Properties
		public string EntityId
		{
			get { return _EntityId; }
			set { _EntityId = value; RaisePropertyChanged("EntityId"); }
		}

		public string Destination
		{
			get { return _Destination; }
			set { _Destination = value; RaisePropertyChanged("Destination"); }
		}

		public bool bOverwrite
		{
			get { return _bOverwrite; }
			set { _bOverwrite = value; RaisePropertyChanged("bOverwrite"); }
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

		public string RDestination
		{
			get
			{
				if (String.IsNullOrWhiteSpace(Destination))
					throw new MissingRequiredParameterException(PDestination);
				return Destination;
			}
		}
		#endregion
	
		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			EntityId = p.GetString(PEntityId);
			Destination = p.GetString(PDestination);
			// Unlike the two strings, the flag has no R-prefixed getter and is read as a plain
			// bool.
			bOverwrite = p.GetBoolean(POverwrite);
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			if (!String.IsNullOrWhiteSpace(EntityId))
				p.Set(PEntityId, EntityId);
			if (!String.IsNullOrWhiteSpace(Destination))
				p.Set(PDestination, Destination);
			// OVERWRITE is written unconditionally, so false is stored explicitly rather than left
			// out.
			p.Set(POverwrite, bOverwrite);
		}

		#endregion
	}
}
