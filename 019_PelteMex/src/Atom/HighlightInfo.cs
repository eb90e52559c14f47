/*
 * Carries the style, colour and line width that an input method applies when it highlights a
 * screen item. Style can change after construction, but colour and width cannot. Dispose only
 * marks the object as disposed.
 */
using System;
using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// Representation of How An Entity should 
    /// be highlighted.
    /// </summary>
    public class HighlightInfo
    {

        /*****************************/
        #region Private Variables

        private HighlightStyle _style = HighlightStyle.None;
        private Color _color = Color.Transparent;
        private Rectangle _screenBounds = new Rectangle(0, 0, 0, 0);
        private Rectangle _localBounds = new Rectangle(0, 0, 0, 0);
        private int _atomSubId;

        #endregion Private Variables
        /*****************************/

        #region Public Properties

        public Color Color { get { return _color; } }
        /// <summary>
        /// Set only by the constructor; InputMethod passes its default width of 10.
        /// </summary>
        public int Width { get; }
        /// <summary>
        /// Writable so a caller can switch the style in place, while Color stays fixed.
        /// </summary>
        public HighlightStyle Style { get { return _style; } set { _style = value; } }

        #endregion Public Properties

        public HighlightInfo(HighlightStyle style, Color color, int width)
        {
            Width = width;
            _style = style;
            _color = color;
        }

        #region Protected Methods

        /// <summary>
        /// The finalizer passes false so that an override knows it must not touch managed objects.
        /// </summary>
        ~HighlightInfo()
        {
            Dispose(false);
        }

        #endregion Protected Methods 

        #region IDisposable implementation

#region deterministic finalizer
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
        #endregion deterministic finalizer

#region virtual area
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, because later calls do nothing.
            if (!disposed)
            {
                disposed = true;
            }
        }
#endregion virtual area
#endregion disposable implementation

        bool disposed = false;
    }
}
