/*
 * Plain holder for proxy settings: server, ProxyType, credentials and port. No defaults are set,
 * so Port starts at zero and the strings at null.
 */
using System;
using AutoMate.Plugins.Crm.Actions;

namespace AutoMate.Plugins.Crm.Constructs
{
	public class ProxyConstruct
	{
		#region Public Properties
		public String Server { get; set; }
		public ProxyType Type { get; set; }
		public String Username { get; set; }
		public String Password { get; set; }
		public Int32 Port { get; set; }
		#endregion
	}
}
