// Stand-in for the host automation program: a step's stored settings, kept as one AML element
// such as <AMDYNAMICSCRM ACTIVITY="list_entity" ENTITY="account"/>, list items as child elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AutoMate.Utilities.UI.Constructs;
using ReflectionUtility;

namespace AutoMate
{
    public class AmlParam
    {
        public AmlParam(XElement element)
        {
            Element = element;
        }

        public XElement Element { get; }

        /// <summary>The run's variables that %name% expressions in a value are read from.</summary>
        public IDictionary<string, object> Variables { get; set; }

        public bool Has(string key)
        {
            return Element.Attribute(key) != null;
        }

        public string GetString(string key)
        {
            return GetString(key, true);
        }

        public string GetString(string key, string defaultValue)
        {
            return Has(key) ? GetString(key) : defaultValue;
        }

        /// <summary>With evaluate, each %name% in the value is replaced by that variable's value.</summary>
        public string GetString(string key, bool evaluate)
        {
            var value = (string)Element.Attribute(key);
            if (value == null || !evaluate || Variables == null)
                return value;
            return Regex.Replace(value, "%([^%]+)%",
                m => Variables.TryGetValue(m.Groups[1].Value, out var v) ? Convert.ToString(v) : m.Value);
        }

        public bool GetBoolean(string key)
        {
            return string.Equals(GetString(key), "YES", StringComparison.OrdinalIgnoreCase);
        }

        public T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            return GetEnum(key, defaultValue, true);
        }

        public T GetEnum<T>(string key, T defaultValue, bool evaluate) where T : struct
        {
            var text = GetString(key, evaluate);
            return text == null ? defaultValue : EnumText.Parse<T>(text);
        }

        public void Set(string key, string value)
        {
            Element.SetAttributeValue(key, value ?? string.Empty);
        }

        public void Set(string key, bool value)
        {
            Set(key, value ? "YES" : "NO");
        }

        public void Set(string key, Enum value)
        {
            Set(key, EnumText.ToText(value));
        }

        public IEnumerable<T> GetObjects<T>() where T : new()
        {
            return Element.Elements(typeof(T).Name).Select(ObjectMarkup.Read<T>).ToList();
        }

        public void AddObject<T>(T item)
        {
            Element.Add(ObjectMarkup.Write(item));
        }

        public void RemoveObjects()
        {
            Element.Elements().Remove();
        }
    }
}
