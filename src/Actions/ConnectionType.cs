/*
 * Offers two connection choices, custom and session based. Its members, Parameter strings and
 * label resource match Provider's member for member, so an edit to one leaves them out of step.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using R = AutoMate.Resources.Plugins.Crm.R;
using AutoMate.Utilities.UI;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Crm.Actions
{
	public enum ConnectionType
	{
        [EnumMarkup(ResourceClass = typeof(R), Parameter = "custom")]
		Custom,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "session_based", LabelResource = "EnumLabelSessionBased")]
        Session_Based
    }
}
