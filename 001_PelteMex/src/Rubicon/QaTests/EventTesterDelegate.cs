namespace PelteMex.Rubicon.QaTests;

/// <summary>
/// Delegate used by the EventsTestViewController when an event test takes place.
/// </summary>
/// <param name="count">The number of elapsed events for this test.</param>
/// <param name="message">A message about the result.</param>
public delegate void EventTesterDelegate( int count, string message );
