/*
 * Holds an atom with the main window it came from, a hit-test flag, and an offset multiplier that
 * starts at 1.
 */
using System.Drawing.Imaging;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.AppManager
{
    public class ClipboardItem
    {
        public Atom.Atom Atom { get; }
        public MainWindow MainWindow { get; set; }
        public bool HitTestForParent { get; }
        public int OffsetMultiplier { get; set; }

        public ClipboardItem(Atom.Atom atom, MainWindow mainWindow, bool hitForParent)
        {
            Atom = atom;
            MainWindow = mainWindow;
            HitTestForParent = hitForParent;
            OffsetMultiplier = 1;
        }

        /// <summary>
        /// This is read from the window on each access, so it gives the window's current page
        /// rather than the page when the item was made.
        /// </summary>
        public Page ContainingPage => MainWindow.CurrentPage;
    }
}
