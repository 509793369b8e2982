/*
 * Names two column choices, all columns or specific columns, with no EnumMarkup attributes, unlike
 * the sibling enums.
 */
using AutoMate.Plugins.Crm.Activities.DynamicsCrm;
using R = AutoMate.Resources.Plugins.Crm.R;
using AutoMate.Utilities.UI;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Crm.Actions
{
	public enum ColumnType
	{
        AllColumns,
        SpecificColumns
    }
}
