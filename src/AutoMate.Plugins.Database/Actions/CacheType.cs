/*
 * Lists the two caching choices a database query can use, each tied to a localized label through
 * its resource class and key.
 */
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Actions
{
    ///deprecated
    public enum CacheType
    {
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Database.R), Parameter = "nocached")]
        NeverCached,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Database.R), Parameter = "usecached")]
        UseCached,
    }
}
