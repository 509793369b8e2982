/*
 * Picks how a query is given, either as an expression or as FetchXML. Each member has a markup
 * Parameter and no label resource.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using R = AutoMate.Resources.Plugins.Crm.R;
using AutoMate.Utilities.UI;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Crm.Actions
{
	public enum QueryType
	{
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "expression")]
		Expression,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "fetchxml")]
		FetchXml
	}
}
