/*
 * Base class for the CRM action binders; it adds the connection provider on top of the inherited
 * session settings. Load picks Session_Based or Custom, and Save calls SaveCustom or SaveSession
 * according to that choice.
 */
using System;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Resources.Plugins;
using AutoMate.Utilities.UI.Constructs;
using AutoMate.Utilities.UI.Actions;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
	public class ServerControlBinder : CreateSessionBinder
	{
		private ConnectionType _Provider;
		private const string PProvider = "PROVIDER";

		public ServerControlBinder()
		{
		}

		#region Public Properties
		public ConnectionType Provider
		{
			get { return _Provider; }
			set { _Provider = value; RaisePropertyChanged("Provider"); }
		}
		#endregion

		#region IAmlActionBinder Members

		public override void Load(AmlParam p, IContext context)
		{
			base.Load(p, context);

			var provider = p.GetEnum<ConnectionType>(PProvider, ConnectionType.Custom, false);
			// A session parameter on the action forces Session_Based even when PROVIDER says
			// Custom. If PROVIDER is absent, it defaults to Custom.
			if (provider == ConnectionType.Session_Based || context.Info.Action.HasSession(p))
			{
				Provider = ConnectionType.Session_Based;	//if the action has a session param, SessionBased is the only valid Provider type
			}
			else
			{
				Provider = ConnectionType.Custom; //set provider to custom
			}
		}

		public override void Save(AmlParam p, IContext context)
		{
			// base.Save is not called. Subclasses reach this choice of SaveCustom or SaveSession
			// through their own base.Save call.
			if(Provider == ConnectionType.Custom)
				SaveCustom(p, context);
			else
			{
				context.Info.Action.SetSessionName(p, SessionName);
				SaveSession(p, context);
			}
		}

		#endregion
	}
}
