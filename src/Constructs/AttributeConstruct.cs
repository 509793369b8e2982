/*
 * Carries one attribute as three strings: its logical name, type and value.
 */
using System;

namespace AutoMate.Plugins.Crm.Constructs
{
	public class AttributeConstruct
	{
		#region Public Properties
		public String LogicalName { get; set; }
		public String Type { get; set; }
		public String Value { get; set; }
		#endregion
	}
}
