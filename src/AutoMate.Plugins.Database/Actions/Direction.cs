/*
 * Enumerates parameter directions, each tagged with a parameter key. By implicit numbering,
 * Unknown is 0 and ReturnValue is 4.
 */
using AutoMate.Resources.Plugins.Database;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Actions
{
	public enum Direction
	{
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "unknown")]
		Unknown,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "input")]
		Input,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "output")]
		Output,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "inputOutput")]
		InputOutput,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "returnValue")]
		ReturnValue
		
	}
}
