/*
 * Holds discovery results: organization names as string pairs, plus the discovery URI, home realm
 * URI and endpoint type, all as plain settable properties.
 */
using System;
using System.Collections.Generic;

namespace AutoMate.Plugins.Crm.Constructs
{
	public class DiscoverCrmConstruct
	{
		#region Public Properties
		public Dictionary<String, String> OrganizationNames { get; set; }
		public String DiscoveryUri { get; set; }
		public String HomeRealmUri { get; set; }
		public String EndpointType { get; set; }
		#endregion
	}
}
