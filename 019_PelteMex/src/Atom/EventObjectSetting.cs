/*
 * Pairs an event object type with an arbitrary value for passing between atoms.
 */
namespace PelteMex.Atom
{
	/// <remarks>Used for Inter-Atom communication.</remarks>
	public class EventObjectSetting
	{
		public EventObjectType Type;
		public object Value;
		public EventObjectSetting(EventObjectType type, object value)
		{
			this.Type = type;
			this.Value = value;
		}
	}
}
