// Stand-in for the host automation program: how its step store writes enums and list items.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Utilities.UI.Attributes
{
    /// <summary>Names the text an enum member is stored as, and its label resource.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumMarkupAttribute : Attribute
    {
        public Type ResourceClass { get; set; }
        public string Parameter { get; set; }
        public string LabelResource { get; set; }
    }
}

namespace AutoMate.Utilities.UI.Constructs
{
    /// <summary>An enum member is stored as its EnumMarkup Parameter text, or else as its name.</summary>
    public static class EnumText
    {
        public static string ToText(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<EnumMarkupAttribute>()?.Parameter ?? value.ToString();
        }

        public static T Parse<T>(string text) where T : struct
        {
            var field = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.GetCustomAttribute<EnumMarkupAttribute>()?.Parameter == text);
            return (T)(field != null ? field.GetValue(null) : Enum.Parse(typeof(T), text, true));
        }
    }
}

namespace ReflectionUtility
{
    /// <summary>A list item is stored as an element named after its type, one attribute a property.</summary>
    public static class ObjectMarkup
    {
        public static XElement Write(object item)
        {
            var element = new XElement(item.GetType().Name);
            foreach (var property in item.GetType().GetProperties())
            {
                var value = property.GetValue(item);
                if (value != null)
                    element.SetAttributeValue(property.Name, value);
            }
            return element;
        }

        public static T Read<T>(XElement element) where T : new()
        {
            var item = new T();
            foreach (var attribute in element.Attributes())
            {
                var property = typeof(T).GetProperty(attribute.Name.LocalName);
                property?.SetValue(item, Convert.ChangeType(attribute.Value, property.PropertyType));
            }
            return item;
        }
    }
}
