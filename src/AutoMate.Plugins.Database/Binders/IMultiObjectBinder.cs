/*
 * Requires implementers to expose a Parameters collection whose additions and removals raise
 * change notifications.
 */
using System.Collections.ObjectModel;
using AutoMate.Plugins.Database.Binders.Database;

namespace AutoMate.Plugins.Database.Binders
{
	public interface IMultiObjectBinder
	{
		ObservableCollection<Parameter> Parameters { get; }
	}
}
