/*
 * Binds a single-record fetch: entity name, record ID, result dataset and an optional column list.
 * Load chooses ColumnType by whether the COLUMNS key exists, and Save writes COLUMNS only in
 * SpecificColumns mode. The column mode therefore round-trips through that key's presence, not
 * through a stored value of its own. The other strings are written only when not blank, and the
 * R-prefixed getters throw MissingRequiredParameterException for blank required values.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class GetEntityBinder : ServerControlBinder
	{
		private string _Entity;
		private string _EntityId;
		private string _ResultDataset;
		/// <summary>
		/// Not saved directly; Load derives it from whether COLUMNS is present.
		/// </summary>
		private ColumnType _ColumnType;
		private string _Columns;

		private const string PEntity = "ENTITY";
		private const string PEntityId = "ID";
		private const string PDataset = "RESULTDATASET";
		private const string PColumns = "COLUMNS";

		public GetEntityBinder()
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

		public string ResultDataset
		{
			get { return _ResultDataset; }
			set { _ResultDataset = value; RaisePropertyChanged("ResultDataset"); }
		}

		public ColumnType ColumnType
		{
			get { return _ColumnType; }
			set { _ColumnType = value; RaisePropertyChanged("ColumnType"); }
		}

		public string Columns
		{
			get { return _Columns; }
			set { _Columns = value; RaisePropertyChanged("Columns"); }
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
				if (String.IsNullOrWhiteSpace(ResultDataset))
					throw new MissingRequiredParameterException(PDataset);
				return ResultDataset;
			}
		}
		#endregion
	
		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			Entity = p.GetString(PEntity);
			EntityId = p.GetString(PEntityId);
			ResultDataset = p.GetString(PDataset);
			// Presence, not content, decides the mode. A COLUMNS key holding "name,city" gives
			// SpecificColumns with that list. No key gives AllColumns and leaves Columns as it
			// was.
			if (p.Has(PColumns))
			{
				ColumnType = ColumnType.SpecificColumns;
				Columns = p.GetString(PColumns);
			}
			else
			{
				ColumnType = ColumnType.AllColumns;
			}
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			if (!String.IsNullOrWhiteSpace(Entity))
				p.Set(PEntity, Entity);
			if (!String.IsNullOrWhiteSpace(EntityId))
				p.Set(PEntityId, EntityId);
			if (!String.IsNullOrWhiteSpace(ResultDataset))
				p.Set(PDataset, ResultDataset);
			// A blank column list is not saved even in SpecificColumns mode, so the next Load
			// finds no COLUMNS and switches back to AllColumns.
			if (ColumnType == ColumnType.SpecificColumns && !String.IsNullOrWhiteSpace(Columns))
				p.Set(PColumns, Columns);
		}

		#endregion
	}
}
