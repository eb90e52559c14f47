namespace PelteMex.Rubicon.Activities.Helpers;

// ReSharper disable once InconsistentNaming
public interface IActivityCreator
{
	/// <summary>
	/// Builds a new activity from the given creation details.
	/// </summary>
	ActivityManager CreateActivity(CreateActivityInfo activityInfo);
}
