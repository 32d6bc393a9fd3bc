// Stand-in for the AutoMate host: one AML step (an XML element) as binders read and write it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins
{
    public class AmlParam
    {
        private readonly XElement _element;

        internal AmlParam(string markup, string tag, string activityId)
        {
            _element = XElement.Parse(markup);
            _element.Name = tag.ToUpperInvariant();
            ActivityId = activityId;
        }

        private AmlParam(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The id of the activity the step runs.
        /// </summary>
        public string ActivityId { get; }

        public string Markup => _element.ToString(SaveOptions.DisableFormatting);

        public bool Has(string name)
        {
            return Attribute(name) != null;
        }

        public string GetString(string name)
        {
            return GetString(name, string.Empty);
        }

        public string GetString(string name, string defaultValue)
        {
            return Attribute(name)?.Value ?? defaultValue;
        }

        public bool GetBoolean(string name)
        {
            return string.Equals(GetString(name), "YES", StringComparison.OrdinalIgnoreCase);
        }

        public T GetEnum<T>(string name, T defaultValue, bool throwIfInvalid) where T : struct
        {
            if (!Has(name))
                return defaultValue;
            if (EnumMarkupAttribute.TryParse(GetString(name), out T value))
                return value;
            if (throwIfInvalid)
                throw new FormatException($"{GetString(name)} is not a valid {name}.");
            return defaultValue;
        }

        /// <summary>
        /// Writes an attribute: booleans as YES (false is the default and is left out), enums as
        /// their AML word; a null value leaves the attribute out.
        /// </summary>
        public void Set(string name, object value)
        {
            if (value == null || false.Equals(value))
            {
                Unset(name);
                return;
            }
            string text = value is bool ? "YES" : value is Enum ? EnumMarkupAttribute.ToWord((Enum)value) : value.ToString();
            XAttribute attribute = Attribute(name);
            if (attribute != null)
                attribute.Value = text;
            else
                _element.SetAttributeValue(name.ToUpperInvariant(), text);
        }

        public void Unset(string name)
        {
            Attribute(name)?.Remove();
        }

        /// <summary>
        /// The step's child objects of type T, one element each, its properties as attributes.
        /// </summary>
        public IEnumerable<T> GetObjects<T>() where T : new()
        {
            return _element.Elements(ObjectTag<T>()).Select(element =>
            {
                T item = new T();
                var step = new AmlParam(element);
                foreach (var property in ObjectProperties<T>().Where(property => step.Has(property.Name)))
                {
                    if (property.PropertyType == typeof(bool))
                        property.SetValue(item, step.GetBoolean(property.Name));
                    else
                        property.SetValue(item, step.GetString(property.Name));
                }
                return item;
            }).ToList();
        }

        public void AddObjects<T>(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                var step = new AmlParam(new XElement(ObjectTag<T>()));
                foreach (var property in ObjectProperties<T>())
                    step.Set(property.Name, property.GetValue(item));
                _element.Add(step._element);
            }
        }

        public void RemoveObjects()
        {
            _element.Elements().Remove();
        }

        private XAttribute Attribute(string name)
        {
            return _element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        private static string ObjectTag<T>()
        {
            return typeof(T).Name.ToUpperInvariant();
        }

        private static IEnumerable<System.Reflection.PropertyInfo> ObjectProperties<T>()
        {
            return typeof(T).GetProperties().Where(property => property.CanRead && property.CanWrite
                && (property.PropertyType == typeof(string) || property.PropertyType == typeof(bool)));
        }
    }
}
