using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.AppManager;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using System.Drawing;
using RubiconInterface;
using PelteMex.Core;

namespace PelteMex.AppManager
{
    /// <summary>Base handler class for application mode handler classes (authoring and communication)</summary>
    public class AppModeHandler : InputHandler
    {
       
        protected ApplicationMode _modeType;
        protected MainWindowHost _owner;

        /// <summary>
        /// Private so every handler must be created with an owner and a mode.
        /// </summary>
        private AppModeHandler() { }


        /// <value>A reference to the main window owning this handler</value>
        public MainWindowHost Owner { get { return _owner; } }

        /// <summary> Gets the application mode type associated with this handler </summary>
        public ApplicationMode ModeType { get { return _modeType; } }

        /// <summary>Initializes a new instance of the <see cref="AppModeHandler"/> class.</summary>
        /// <param name="owner">The main window host</param>
        /// <param name="type">The application mode</param>
        public AppModeHandler(MainWindowHost owner, ApplicationMode type)
        {
            _owner = owner;
            _modeType = type;
        }

        /// <value>An instance of an IAtomCommander for sending commands to the RAP thread</value>
        public IAtomCommander AtomCommander { get; set; }

        /// <summary>This method is called when the handler is switched to</summary>
        /// <param name="prevMode">The mode we are switching from</param>
        public virtual void OnStart(ApplicationMode prevMode)
        { }

        /// <summary>This method is called when the handler is switched from</summary>
        /// <param name="newMode">The mode we are switching to</param>
        public virtual void OnStop(ApplicationMode newMode)
        { }

        /// <summary>This method is called when the application window has lost input focus</summary>
        public virtual void OnLostFocus()
        { }
        /// <summary>Raised before the page change</summary> 
        /// <param name="curPage">The new page</param>
        /// <param name="isUndoRedo">whether or not the page change was due to an undo or redo operation</param>
        public virtual void OnPrePageChanged(Page curPage, bool isUndoRedo)
        { }
        /// <summary>Raised after the page changes</summary> 
        /// <param name="newPage">The new page</param>
        /// <param name="isUndoRedo">whether or not the page change was due to an undo or redo operation</param>
        public virtual void OnPostPageChanged(Page newPage, bool isUndoRedo)
        { }

        /// <summary>Raised after the page is opened or closed</summary> 
        /// <param name="popup">The popup page being opened or closed</param>
        /// <param name="opened">True if the popup page is opening, false if closing</param>
        public virtual void OnPopupChanged(Page popup, bool opened)
        { }

        /// <summary> Notification that a child in the page hierarchy has changed its transform, this allows a hook to 
        /// make decisions about reflowing the page </summary>
        /// <param name="child">the child with the changed transform</param>
        /// <param name="type">Type of transformation a particular child undergone</param>
        public virtual void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
        { }

        /// <summary>Allows for intercepting the mode switch operation</summary>
        /// <param name="newMode">the new mode, authoring or communication</param>
        /// <returns>false if the mode switch should be prevented</returns>
        public virtual bool OnModeSwitch(ApplicationMode newMode)
        {
            // Default allows every mode switch; subclasses return false to block it.
            return true;
        }

        /// <summary>Sets the system mouse pointer</summary>
        /// <param name="cursor">the new system mouse pointer</param>
        protected internal void CursorSet(AtomCursor cursor)
        { _owner.MainWindow.Cursor = cursor; }

        /// <summary>Attempts to gain focus for the graphics window</summary>
        protected internal void Focus()
        { _owner.Focus(); }
        /// <summary>Invalidates a portion of the graphics window - the handler calls this when changes 
        /// are made to a page, and more drawing needs to be done</summary>
        /// <param name="rect">the rectangle to invalidate</param>
        protected internal void Invalidate(Rectangle rect)
        { _owner.Invalidate(rect); }

 }
}
