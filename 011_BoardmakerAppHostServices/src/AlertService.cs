/*
 * Shows a single-button alert on whichever page the current-view provider reports, running the
 * call through the main-thread helper.
 */
using System;
using System.Threading.Tasks;
using Boardmaker.AppHostServices.Views;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Boardmaker.AppHostServices;

#nullable enable

[RubiconObjectProxyable]
public class AlertService
{
    private readonly ICurrentViewProvider _currentViewProvider;

    public AlertService(ICurrentViewProvider currentViewProvider)
    {
        _currentViewProvider = currentViewProvider;
    }

    public Task<bool> ShowAlert(string title, string message, string cancel)
    {
        // The helper's task is returned as is, so a caller's await covers both the hop to the main
        // thread and the alert itself.
        return DeviceTask.RunOnMainThread(async () =>
            {
                await _currentViewProvider.CurrentPage.DisplayAlert(title, message, cancel);
                // True only signals that the alert was dismissed, because the lone cancel button
                // offers no choice to report.
                return true;
            }
        );
    }
}
