/*
 * Base for pgx-backed system dialogs. ShowDlg opens the popup centered over the default overlay
 * color, calls the OnShowDlg hook, and returns the task that yields the DialogReturn.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Interfaces;
using PelteMex.Core;
using System.Drawing;
using System.Threading.Tasks;

namespace PelteMex.AtlasUI
{
    public class SystemDialogPopupWrapper : SystemPopup
    {
        public SystemDialogPopupWrapper(MainWindow mainWindow)
            : base(mainWindow)
        {
        }
        /// <summary>
        /// OnShowDlg is called once ShowDialog has returned its task, not after the dialog closes.
        /// </summary>
        public Task<DialogReturn> ShowDlg()
        {
            Task<DialogReturn> ret = ShowDialog(Page.DefaultPopupOverlayColor, new Point(0, 0), HorizontalJust.Center, VerticalJust.Center);
            OnShowDlg();
            return ret;
        }

        protected virtual void OnShowDlg()
        {
        }

        #region IAtomDialog Members

        public ProductType AppliesToProductType
        {
            get { return ProductType.TabbedDialog; }
        }

        #endregion
    }
}
