/*
 * Lists the two audit switch choices. Through EnumMarkup, each member carries the parameter text
 * "enable" or "disable" from the CRM resources.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using R = AutoMate.Resources.Plugins.Crm.R;
using AutoMate.Utilities.UI;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Crm.Actions
{
	public enum AuditAction
	{
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "enable")]
		Enable,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "disable")]
		Disable,
	}
}
