/*
 * Enumerates time units from milliseconds to hours, each giving a literal label and parameter key
 * instead of a resource class.
 */
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Actions
{
    public enum Measure
    {
        [EnumMarkup(Label = "milliseconds", Parameter = "milliseconds")]
        Milliseconds,
        [EnumMarkup(Label = "seconds", Parameter = "seconds")]
        Seconds,
        [EnumMarkup(Label = "minutes", Parameter = "minutes")]
        Minutes,
        [EnumMarkup(Label = "hours", Parameter = "hours")]
        Hours
    }
}
