/*
 * Holds the entity name and ID for a delete action, and moves them between the action's AML
 * parameters and bindable properties. Load reads ENTITY and ID after the inherited connection
 * settings. Save writes back only the values that are not blank. The R-prefixed getters throw
 * MissingRequiredParameterException, naming the parameter, when a value is blank.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class DeleteEntityBinder : ServerControlBinder
	{
		private string _Entity;
		private string _EntityId;

		private const string PEntity = "ENTITY";
		private const string PEntityId = "ID";

		public DeleteEntityBinder()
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

		/// <summary>
		/// Whitespace counts as missing here, so "  " throws with ENTITY as the parameter name.
		/// </summary>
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
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			// A blank Entity leaves ENTITY out instead of writing an empty value.
			if (!String.IsNullOrWhiteSpace(Entity))
				p.Set(PEntity, Entity);
			if (!String.IsNullOrWhiteSpace(EntityId))
				p.Set(PEntityId, EntityId);
		}

		#endregion
	}
}
