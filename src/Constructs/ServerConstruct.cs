/*
 * Collects the connection settings for a CRM server, including address, organization, credentials,
 * discovery and organization URIs, protocol, timeout and proxy.
 */
using System;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Constructs;

namespace AutoMate.Plugins.Crm.Constructs
{
	public class ServerConstruct
	{
		#region Constructor
		/// <summary>
		/// Every string property starts as String.Empty rather than null. The non-string properties
		/// keep their defaults, so Timeout is 0, both flags are false and Proxy is null.
		/// </summary>
		public ServerConstruct()
		{
			ServerAddress = String.Empty;
			OrganizationName = String.Empty;
			Username = String.Empty;
			Password = String.Empty;
			Domain = String.Empty;
			DiscoveryUri = String.Empty;
			OrganizationUri = String.Empty;
			HomeRealmUri = String.Empty;
			AuthType = String.Empty;
		}
		#endregion

		#region Public Properties
		public String ServerAddress { get; set; }
		public String OrganizationName { get; set; }
		public String Username { get; set; }
		public String Password { get; set; }
		public String Domain { get; set; }
		public HttpProtocol Protocol { get; set; }
		public Int32 Timeout { get; set; }
		public Boolean AutoDiscover { get; set; }
		public String DiscoveryUri { get; set; }
		public String OrganizationUri { get; set; }
		public String HomeRealmUri { get; set; }
		public String AuthType { get; set; }
		public ProxyConstruct Proxy { get; set; }
		public Boolean IsOffice365 { get; set; }
		#endregion
	}
}
