/*
 * Answer codes where OK equals Yes, Canceled equals Cancel, Failed is distinct.
 */
namespace PelteMex.AppManager
{
    public enum QueryResult
    {
        No,
        Yes,
        Cancel,
        OK = Yes,
        Canceled = Cancel,
        Failed = 3
    }
}
