/*
 * Binds an update of one record: entity name, record ID and a list of attribute objects to set.
 * Load refills the Attribute collection from the objects stored on the parameter. Save clears
 * those stored objects, then writes back only attributes that have both a logical name and a type.
 * Unlike the sibling binders, Save writes ENTITY and ID even when they are blank.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using System.Collections.ObjectModel;
using AutoMate.Utilities.UI.Actions;
using AutoMate.Utilities.UI.Constructs;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class UpdateEntityBinder : ServerControlBinder
	{
		private string _Entity;
		private string _EntityId;
		private ObservableCollection<Data.Attribute> _Attribute;

		private const string PEntity = "ENTITY";
		private const string PEntityId = "ID";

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

		/// <summary>
		/// The collection is created on first read, so the getter never returns null. The setter
		/// keeps the current collection when given the same instance.
		/// </summary>
		public ObservableCollection<Data.Attribute> Attribute { get { if (_Attribute == null) _Attribute = new ObservableCollection<Data.Attribute>(); return _Attribute; } set { if (value != _Attribute) _Attribute = value; } }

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
		#endregion
	
		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			Entity = p.GetString(PEntity);
			EntityId = p.GetString(PEntityId);

			Attribute.Clear();
			foreach(Data.Attribute item in p.GetObjects<Data.Attribute>())
			{
				Attribute.Add(item);
			}
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			// Clearing first means only the current collection's entries are stored, not objects
			// saved earlier.
			p.RemoveObjects();

			p.Set(PEntity, Entity);
			p.Set(PEntityId, EntityId);
			if (Attribute.Count > 0)
			{
				foreach (Data.Attribute attribute in Attribute)
				{
					// Rows missing a logical name or type are dropped; an empty Value is still
					// saved.
					if (!String.IsNullOrEmpty(attribute.LogicalName) && !String.IsNullOrEmpty(attribute.Type))
					{
						p.AddObject<Data.Attribute>(attribute);
					}
				}
			}
		}

		#endregion
	}
}
