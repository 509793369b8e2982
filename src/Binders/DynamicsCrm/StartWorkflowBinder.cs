/*
 * Binds a start-workflow action: the workflow ID, the ID of the record it runs on and the name of
 * the variable that receives the result. Load reads WORKFLOWID, ID and RESULTVARIABLE after the
 * inherited connection settings. Save writes back each value only when it is not blank. Each of
 * the three has an R-prefixed getter that throws MissingRequiredParameterException with its
 * parameter key when the value is null, empty or whitespace.
 */
using System;
using System.Text;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class StartWorkflowBinder : ServerControlBinder
	{
		private string _WorkflowId;
		private string _EntityId;
		private string _ResultVariable;

		private const string PWorkflowId = "WORKFLOWID";
		/// <summary>
		/// This is the same ID key the other entity binders here use for a record ID.
		/// </summary>
		private const string PEntityId = "ID";
		private const string PResultVariable = "RESULTVARIABLE";

		public StartWorkflowBinder()
		{
		}

		#region Public Properties
		public string WorkflowId
		{
			get { return _WorkflowId; }
			set { _WorkflowId = value; RaisePropertyChanged("WorkflowId"); }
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
		/// "  " counts as missing and throws with WORKFLOWID.
		/// </summary>
		public string RWorkflowId
		{
			get
			{
				if (String.IsNullOrWhiteSpace(WorkflowId))
					throw new MissingRequiredParameterException(PWorkflowId);
				return WorkflowId;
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

			WorkflowId = p.GetString(PWorkflowId);
			EntityId = p.GetString(PEntityId);
			ResultVariable = p.GetString(PResultVariable);
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			// Blank values are left out instead of being written as empty entries.
			if (!String.IsNullOrWhiteSpace(WorkflowId))
				p.Set(PWorkflowId, WorkflowId);
			if (!String.IsNullOrWhiteSpace(EntityId))
				p.Set(PEntityId, EntityId);
			if (!String.IsNullOrWhiteSpace(ResultVariable))
				p.Set(PResultVariable, ResultVariable);
		}

		#endregion
	}
}
