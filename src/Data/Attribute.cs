using AutoMate.Plugins.Crm.Constructs;

namespace AutoMate.Plugins.Crm.Data
{
    /// <summary>
    /// One row of the create and update steps' attribute lists, stored as a child element of the
    /// step and handed to the client as it is.
    /// </summary>
    public class Attribute : AttributeConstruct
    {
    }
}
