/*
 * Bundles a script event with the settings to go with it in a queue.
 */
namespace PelteMex.Atom
{
	public class EventQueueItem
	{
		public ScriptEvent Event;
		public EventObjectSetting[] Settings;

		public EventQueueItem(ScriptEvent atomEvent, EventObjectSetting[] settings)
		{
			this.Event = atomEvent;
			this.Settings = settings;
		}
	}
}
