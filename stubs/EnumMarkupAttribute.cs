// Stand-in for the AutoMate host: the attribute that gives an enum value its AML word and label.
using System;
using System.Linq;
using System.Reflection;

namespace AutoMate.Utilities.UI.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumMarkupAttribute : Attribute
    {
        public string Label { get; set; }
        public string Parameter { get; set; }
        public Type ResourceClass { get; set; }
        public string LabelResource { get; set; }

        /// <summary>
        /// The AML word of an enum value: its Parameter, or its name when it has none.
        /// </summary>
        public static string ToWord(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<EnumMarkupAttribute>()?.Parameter ?? value.ToString();
        }

        /// <summary>
        /// The first value of T whose AML word is the given word, ignoring case; false when none is.
        /// </summary>
        public static bool TryParse<T>(string word, out T value) where T : struct
        {
            value = default(T);
            foreach (T candidate in Enum.GetValues(typeof(T)).Cast<T>())
            {
                if (string.Equals(ToWord((Enum)(object)candidate), word, StringComparison.OrdinalIgnoreCase))
                {
                    value = candidate;
                    return true;
                }
            }
            return false;
        }
    }
}
