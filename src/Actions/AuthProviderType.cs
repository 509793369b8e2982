/*
 * Lists the ways a CRM connection can authenticate. Through EnumMarkup, each member pairs a
 * lowercase Parameter string with a label resource key from the CRM resources.
 * Parameters.Default_AuthType stores this enum's member name, not its Parameter text.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using R = AutoMate.Resources.Plugins.Crm.R;
using AutoMate.Utilities.UI;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Crm.Actions
{
	public enum AuthProviderType
	{
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "none", LabelResource = "EnumLabelNone")]
		None,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "active_directory", LabelResource = "EnumLabelActiveDirectory")]
		ActiveDirectory,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "federation", LabelResource = "EnumLabelFederation")]
		Federation,
		/// <summary>
		/// Renaming this member breaks the string default "LiveId" unless that default changes too.
		/// </summary>
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "live_id", LabelResource = "EnumLabelLiveId")]
		LiveId,
		/// <summary>
		/// The Parameter text is "online_federation", with an underscore, while the member name has
		/// none, so neither form can be built from the other.
		/// </summary>
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "online_federation", LabelResource = "EnumLabelOnlineFederation")]
		OnlineFederation
	}
}
