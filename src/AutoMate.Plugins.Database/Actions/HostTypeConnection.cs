/*
 * Enumerates three connection hosts. System and Host carry the same "Host" parameter key, so the
 * key alone cannot tell them apart.
 */
using AutoMate.Resources.Plugins.Database;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Actions
{
	public enum HostTypeConnection
	{
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "Host")]
		System,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "Host")]
		Host,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "Session")]
		Session
	}
}
