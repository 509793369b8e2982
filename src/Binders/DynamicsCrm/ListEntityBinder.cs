/*
 * Binds a list query over one entity, plus the result dataset name. The query is either an
 * expression query with all or selected columns, or a FetchXml query. Load infers both QueryType
 * and ColumnType from which keys are filled. Save writes only the keys that belong to the chosen
 * mode, so switching modes drops the other mode's value. REntity and RDataset throw
 * MissingRequiredParameterException when blank.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class ListEntityBinder : ServerControlBinder
	{
		private string _Entity;
		private QueryType _QueryType;
		private ColumnType _ColumnType;
		private string _Columns;
		private string _Query;
		private string _Dataset;

		private const string PEntity = "ENTITY";
		private const string PQueryType = "QUERYTYPE";
		private const string PColumns = "COLUMNS";
		private const string PQuery = "QUERY";
		private const string PDataset = "RESULTDATASET";

		public ListEntityBinder()
		{
		}

		#region Public Properties
		public string Entity
		{
			get { return _Entity; }
			set { _Entity = value; RaisePropertyChanged("Entity"); }
		}

		public QueryType QueryType
		{
			get { return _QueryType; }
			set { _QueryType = value; RaisePropertyChanged("QueryType"); }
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

		public string Query
		{
			get { return _Query; }
			set { _Query = value; RaisePropertyChanged("Query"); }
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
			Query = p.GetString(PQuery);
			// Defaults are set first, so each branch only changes what differs from expression
			// mode with all columns.
			ColumnType = ColumnType.AllColumns;
			QueryType = QueryType.Expression;
			// A non-blank QUERY wins: it selects FetchXml, and any COLUMNS value is ignored. With
			// QUERY blank, a COLUMNS key selects SpecificColumns; for example, QUERY absent and
			// COLUMNS "name" gives Expression with SpecificColumns.
			if (!String.IsNullOrWhiteSpace(Query))
			{
				QueryType = QueryType.FetchXml;
			}
			else
			{
				if (p.Has(PColumns))
				{
					Columns = p.GetString(PColumns);
					ColumnType = ColumnType.SpecificColumns;
				}
			}
			Dataset = p.GetString(PDataset);
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			if (!String.IsNullOrWhiteSpace(Entity))
				p.Set(PEntity, Entity);

			// Any QueryType other than Expression is treated as FetchXml here, so QUERY is written
			// and COLUMNS never is.
			if (QueryType == QueryType.Expression)
			{
				if (ColumnType == ColumnType.SpecificColumns)
				{
					if (!String.IsNullOrWhiteSpace(Columns))
						p.Set(PColumns, Columns);
				}
			}
			else
			{
				if (!String.IsNullOrWhiteSpace(Query))
					p.Set(PQuery, Query);
			}
			if (!String.IsNullOrWhiteSpace(Dataset))
				p.Set(PDataset, Dataset);
		}

		#endregion
	}
}
