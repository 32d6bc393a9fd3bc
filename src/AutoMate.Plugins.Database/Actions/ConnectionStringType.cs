/*
 * Enumerates the three sources a connection string can come from, each member carrying its
 * parameter key.
 */
using AutoMate.Resources.Plugins.Database;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Actions
{
	public enum ConnectionStringType
	{
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "custom")]
		CustomConnectionString,
		/// <summary>
		/// Session has implicit value 1, numbered from zero in declaration order.
		/// </summary>
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "session")]
		Session,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "predefined")]
		PredefinedConnectionString
		
	}
}
