/*
 * Gives the same two choices as ConnectionType, custom and session based, with identical Parameter
 * strings and the same label resource.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using R = AutoMate.Resources.Plugins.Crm.R;
using AutoMate.Utilities.UI;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Crm.Actions
{
	public enum Provider
	{
        [EnumMarkup(ResourceClass = typeof(R), Parameter = "custom")]
		Custom,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "session_based", LabelResource = "EnumLabelSessionBased")]
        Session_Based
    }
}
