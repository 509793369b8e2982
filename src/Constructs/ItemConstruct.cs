/*
 * A plain property bag for one item: name, description, type, selected flag, value, allowed values
 * and string metadata. No defaults are set, so both collections start as null.
 */
using System;
using System.Collections.Generic;

namespace AutoMate.Plugins.Crm.Constructs
{
	public class ItemConstruct
	{
		#region Public Properties
		public String Name { get; set; }
		public String Description { get; set; }
		public String Type { get; set; }
		public Boolean Selected { get; set; }
		public String Value { get; set; }
		public List<String> PossibleValues { get; set; }
		public Dictionary<String, String> Metadata { get; set; }
		#endregion
	}
}
