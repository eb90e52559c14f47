/*
 * Raises EventTesterHandler with a count and message; with no subscribers, nothing happens.
 */
namespace PelteMex.Rubicon.QaTests
{
    public class EventTester
    {
        public event EventTesterDelegate? EventTesterHandler;

        public void RaiseTestEvent(int count, string message) => EventTesterHandler?.Invoke(count, message);
    }
}
