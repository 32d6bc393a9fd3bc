/*
 * Enumerates three ways to open a session connection, each member tagged with a parameter key;
 * Custom and File also name their own label resource.
 */
using AutoMate.Resources.Plugins.Database;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Actions
{
	public enum ConnectionSessionType
	{
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "database")]
		Database,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "connection_string", LabelResource = "CustomStringLabel")]
		Custom,
		[EnumMarkup(ResourceClass = typeof(R), Parameter = "file", LabelResource = "DataLinkFileStringLabel")]
		File
		
	}
}
