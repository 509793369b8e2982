/*
 * Binds an audit-data request: entity name, record ID and the name of the dataset that receives
 * the results. Load reads ENTITY, ID and RESULTDATASET after the inherited connection settings,
 * and Save writes back each one only when it is not blank. The R-prefixed getters are the checked
 * accessors: each throws MissingRequiredParameterException with its parameter key when the value
 * is null, empty or whitespace.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class GetAuditDataBinder : ServerControlBinder
	{
		private string _Entity;
		private string _EntityId;
		private string _Dataset;

		private const string PEntity = "ENTITY";
		private const string PEntityId = "ID";
		/// <summary>
		/// Stored under RESULTDATASET, although the property is named Dataset.
		/// </summary>
		private const string PDataset = "RESULTDATASET";

		public GetAuditDataBinder()
		{
		}

		#region Public Properties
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

		public string Dataset
		{
			get { return _Dataset; }
			set { _Dataset = value; RaisePropertyChanged("Dataset"); }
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

		public string RDataset
		{
			get
			{
				if (String.IsNullOrWhiteSpace(Dataset))
					throw new MissingRequiredParameterException(PDataset);
				return Dataset;
			}
		}
		#endregion
	
		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			Entity = p.GetString(PEntity);
			EntityId = p.GetString(PEntityId);
			Dataset = p.GetString(PDataset);
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			// Blank values are skipped rather than written, so the saved parameters hold only what
			// was filled in.
			if (!String.IsNullOrWhiteSpace(Entity))
				p.Set(PEntity, Entity);
			if (!String.IsNullOrWhiteSpace(EntityId))
				p.Set(PEntityId, EntityId);
			if (!String.IsNullOrWhiteSpace(Dataset))
				p.Set(PDataset, Dataset);
		}

		#endregion
	}
}
