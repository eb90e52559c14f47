/*
 * Hosts a single atom inside a main window, keeps it at the window origin and sized to the window,
 * and drives the window's updates when idle. The constructor creates the drawing context and main
 * window and points input at that window; SetHostedAtom then attaches the one atom.
 */
using System;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.AppManager
{
    public class AtomMainWindowHost : MainWindowHostBase
    {
        private PelteMex.Atom.Atom _atom;

        public AtomMainWindowHost(AppMngr appMngr, ITextMeasurementService textMeasurementService) : base(appMngr)
        {
            MainDC = new AtomDC(textMeasurementService);
            MainWindow = new MainWindow(_appMngr, null, this, MainDC);
            _inputHandler.SetTarget(MainWindow, MainWindow);
        }

        public bool SetHostedAtom(Atom.Atom atom)
        {
            // Returns false for a null atom or when an atom is already hosted.
            if (atom == null || _atom != null)
                return false;

            var rect = atom.BoundingBox;
            // Moves the atom to the window origin while keeping its width and height.
            rect.X = rect.Y = 0;
            atom.BoundingBox = rect;

            MainWindow.AddChild(atom);
            _atom = atom;
            return true;
        }

        public override void OnSizeChange(Size size)
        {
            var winRect = new Rectangle(Point.Empty, size);
            Bounds = winRect;

            // Bounds is updated even when the size is unchanged. Only a real change resizes the
            // window and atom and repaints, so going from 800x600 to 1024x768 resizes both and
            // invalidates everything.
            if (MainWindow.BoundingBox == winRect)
                return;
            else
            {
                MainWindow.BoundingBox = winRect;
                if (_atom != null)
                    _atom.Resize(MainWindow.BoundingBox.Width, MainWindow.BoundingBox.Height);
                Invalidate(AtomDC.InvalidateAll);
            }
        }

        public override PageLayout GetPageLayout(DesignManager designManager)
        {
            // Requires a successful SetHostedAtom call first.
            return new PageLayout(_atom.BoundingBox, _atom.ScreenRect);
        }

        public override bool OnIdle()
        {
            if (MainWindow == null)
                return false;

            var context = MainWindow.ProjectContext;
            // While a project runs in use mode, updates repeat until one returns something other
            // than FinishNow, and the method returns true. Otherwise the window gets a tick-based
            // update and the method returns false.
            if (Mode == ApplicationMode.Use && context.IsRunning)
            {
                while (context.Update() == AseUpdateResult.FinishNow)
                {
                    // FinishNow simply tells us to finish the iteration now
                }
                return true;
            }

            MainWindow?.Update(Environment.TickCount);
            return false;
        }
    }
}
