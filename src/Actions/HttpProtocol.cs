/*
 * Lists the two protocols, HTTPS and HTTP, with HTTPS first. The Parameter texts come from the CRM
 * resources, and neither member has a label resource.
 */
using AutoMate.Utilities.UI;
using R = AutoMate.Resources.Plugins.Crm.R;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Crm.Actions
{
	public enum HttpProtocol
	{
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "https")]
		Https,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "http")]
		Http
	}
}
