/*
 * Passes cursor hide and show requests to the platform ICursorService supplied at construction,
 * and keeps no state of its own.
 */
using PelteMex.Rubicon.Rubicon;
using System.Timers;
using Microsoft.Maui.Storage;
using Timer = System.Timers.Timer;
using AppHostServices = Boardmaker.AppHostServices;

namespace Boardmaker.AppHostServices
{
    /// <summary>
    /// Service for managing cursor visibility.
    /// </summary>
    [RubiconObjectProxyable]
    public class CursorService
    {
        private readonly ICursorService _platformCursorService;

        public CursorService(ICursorService platformCursorService)
        {
            _platformCursorService = platformCursorService;
        }

        /// <summary>
        /// Both methods are virtual, so a subclass can replace the plain delegation.
        /// </summary>
        public virtual void HideCursor()
        {
            _platformCursorService.HideCursor();
        }

        public virtual void ShowCursor()
        {
            _platformCursorService.ShowCursor();
        }
    }
}
