/*
 * Immutable value combining activation method, pending-selection style and switch wait time in
 * milliseconds.
 */
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Input;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    internal readonly record struct GazeFeedbackMode(
        EyeTrackingActivationMethod Method,
        PendingSelectionStyle Style,
        int SwitchWaitTimeMs);
}
