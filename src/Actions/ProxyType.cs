/*
 * Lists the proxy settings default, none and HTTP. Unlike the sibling enums, it takes its labels
 * from the common plugin resources, so each EnumLabelProxy key must exist there.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using AutoMate.Utilities.UI.Attributes;
using R = AutoMate.Resources.Plugins.Common.R;

namespace AutoMate.Plugins.Crm.Actions
{
    public enum ProxyType
    {
        [EnumMarkup(ResourceClass = typeof(R), Parameter = "default", LabelResource = "EnumLabelProxyDefault")]
        Default,
        [EnumMarkup(ResourceClass = typeof(R), Parameter = "none", LabelResource = "EnumLabelProxyNone")]
        None,
        [EnumMarkup(ResourceClass = typeof(R), Parameter = "http", LabelResource = "EnumLabelProxyHttp")]
        Http
    };
}
