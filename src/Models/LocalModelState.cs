/*
 * States a locally stored record can carry, from locally created to synced.
 */
namespace ServiceTimesheet.App.Native.Models
{
	public enum LocalModelState { LocalyCreated, Synced, LocalyDeleted, LocalyChanged }
}
