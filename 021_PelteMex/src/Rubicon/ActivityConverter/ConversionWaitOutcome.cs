/*
 * Three results of a conversion wait: completed, stopped after a cancel, or abandoned.
 */
namespace PelteMex.Rubicon.ActivityConverter;

internal enum ConversionWaitOutcome
{
    Completed = 0,
    StoppedAfterCancel = 1,
    Abandoned = 2,
}
