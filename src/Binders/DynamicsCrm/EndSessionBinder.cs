/*
 * Binds the end-session action, which carries only a session name. Load reads it through the
 * context's action info, and Save writes it back after the base values.
 */
using System;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class EndSessionBinder : GenericBinder
	{
		public EndSessionBinder()
		{
		}

		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			SessionName = context.Info.Action.GetSessionName(p);
		}

		public override void Save(AmlParam p, IContext context)
		{
			base.Save(p, context);

			context.Info.Action.SetSessionName(p, SessionName);
		}

		#endregion
	}
}
