/*
 * A Page used for system popups: it never uses caching, places itself relative to the app's
 * top-left corner, and on Close hands the close to its ISysPopupHost when one is set, marking the
 * result Cancel, otherwise closing as a normal Page.
 */
using System;
using System.Drawing;
using System.Xml.XPath;
using PelteMex.Interfaces;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	public class SystemPopup : Page
	{
        #region Properties
        public virtual string Title { get { return Name;} }
        #endregion
		protected ISysPopupHost _atomHost;
	
		/// <summary>
		/// Popups are always rebuilt rather than reused from the page cache.
		/// </summary>
		public override bool UseCaching { get { return false;}}
		
		#region c'tors
		public SystemPopup(MainWindow mainWindow) : base(mainWindow)
        {
        }
		#endregion

        #region IExModalHost

        public override bool ShowPopup(bool bModal, Color overlayColor, Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            if (_mainWindow.MainWindowHost is ISysPopupHost || Mode == ApplicationMode.Design)
            {
                throw new Exception("The ISysPopupHostFactory from the rubicon refactor needs to be implemented");
            }
            else
            {
                return base.ShowPopup(bModal, overlayColor, offset, hJust, vJust);
            }
        }

		#endregion

        #region Frame position

        /// <summary>
        /// Unlike the base, the offset and justification are applied against the app's top-left
        /// corner rather than against the page.
        /// </summary>
        public override void PositionPageInMainWindow(Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // Position popups relative to top left corner of the app instead of page itself
            SetPosition(offset, hJust, vJust);
        }

        /// <summary>
        /// Drawing is suspended for the whole close so the host or page teardown is not painted
        /// part way through.
        /// </summary>
        public override void Close()
        {
            using (_mainWindow.DoSuspendDrawing(true))
            {
                if (_atomHost != null)
                {
                    DialogReturn = DialogReturn.Cancel;
                    _atomHost.Close();
                }
                else
                {
                    base.Close();
                }
            }
        }

        #endregion
    }
}
