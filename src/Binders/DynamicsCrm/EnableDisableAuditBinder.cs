/*
 * Binds an audit enable/disable action: the AuditAction, whether to audit the organization,
 * whether to audit an entity, and which entity. Load reads each value after the inherited
 * connection settings. Save always writes the action and both flags, but writes ENTITY only when
 * entity auditing is on and a name is set. REntity is the only required-value check.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class EnableDisableAuditBinder : ServerControlBinder
	{
		private AuditAction _Action;
		private bool _bAuditOrganization;
		private bool _bAuditEntity;
		private string _Entity;

		private const string PAction = "ACTION";
		private const string PAuditOrganization = "AUDITORGANIZATION";
		private const string PAuditEntity = "AUDITENTITY";
		public const string PEntity = "ENTITY";

		public EnableDisableAuditBinder()
		{
		}

		#region Public Properties
		public AuditAction Action
		{
			get { return _Action; }
			set { _Action = value; RaisePropertyChanged("Action"); }
		}

		public bool bAuditOrganization
		{
			get { return _bAuditOrganization; }
			set { _bAuditOrganization = value; RaisePropertyChanged("bAuditOrganization"); }
		}

		public bool bAuditEntity
		{
			get { return _bAuditEntity; }
			set { _bAuditEntity = value; RaisePropertyChanged("bAuditEntity"); }
		}

		public string Entity
		{
			get { return _Entity; }
			set { _Entity = value; RaisePropertyChanged("Entity"); }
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
		#endregion
	
		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			// If ACTION is absent, the action falls back to AuditAction.Enable.
			Action = p.GetEnum<AuditAction>(PAction, AuditAction.Enable, false);
			bAuditOrganization = p.GetBoolean(PAuditOrganization);
			bAuditEntity = p.GetBoolean(PAuditEntity);
			Entity = p.GetString(PEntity);
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			p.Set(PAction, Action);
			p.Set(PAuditOrganization, bAuditOrganization);
			p.Set(PAuditEntity, bAuditEntity);

			// With bAuditEntity false the entity name is dropped on save, so a later Load does not
			// get it back.
			if(bAuditEntity && !String.IsNullOrWhiteSpace(Entity))
				p.Set(PEntity, Entity);
		}

		#endregion
	}
}
