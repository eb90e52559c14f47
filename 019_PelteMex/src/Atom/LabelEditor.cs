using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.XPath;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using Common.NetStandard.Threading;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Themes;
using AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
    /// <summary>
    /// Edits a Label in place by overlaying a borderless, transparent message window on it, copying
    /// its symbol settings and text markup.
    /// </summary>
    public class LabelEditor : MessageWindow
    {
        #region Field Declarations

        private Label _editLabel;
        private HorizontalJust? _editLabelHorzJust;
        private VerticalJust? _editLabelVertJust;

        #endregion

        #region Properties
        
        private Label EditLabel
        {
            get => _editLabel;
            // Replacing the label disposes the previous one, so this editor owns whatever label is
            // assigned here.
            set
            {
                if(_editLabel != null)
                {
                    _editLabel.Dispose();
                }

                _editLabel = value;
            }
        }

        public override string FriendlyObjectName
        {
            get
            {
                return "Label Editor";
            }
        }

        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            return Array.Empty<AtomPropertyDef>();
        }
        #endregion

        public LabelEditor(MainWindow mainWindow, Label editLabel)
            : base(mainWindow)
        {
            BgColor = Color.Transparent;
            BorderWidth = 0;

            EditLabel = editLabel;

            this.SetNoScrollBar(true);
            SpellMode = MessageWindowSpellMode.ShowAndSuggest;

            // A null label leaves the window created but unconfigured; every later method that
            // uses EditLabel checks for null or relies on this.
            if(EditLabel == null)
            {
                return; // we will be eventually destroyed
            }


            Capabilities = Capability.None;

            Parent = _mainWindow;

            SymbolMode = editLabel.SymbolMode;
            EditMode = MessageWindowEditMode.PlayAndDesignMode;

            SymbolateHgt = editLabel.SymbolateHgt;
            SymbolateLoc = editLabel.SymbolateLoc;
            SymbolateWhat = editLabel.SymbolateWhat;
            SymbolateWords = editLabel.SymbolateWords;
            SymbolateAllSameWidth = editLabel.SymbolateAllSameWidth;

            UpdatePositionFromEditLabel();

            InitializeTextContent();

            InsertText(editLabel.GetText(GetTextType.DocumentMarkup, true, true, true));
            MoveCursor(CursorMove.DocumentBegin);

            // If a button is already down when the editor opens, capture keeps the rest of that
            // drag inside the editor instead of cancelling it.
            if(MouseState.MouseButtons != MouseButtons.None)
            {
                MouseCapture = true;
            }

            // Clearing focus first makes the following set a real change, so focus-gain handling
            // runs even if focus was already set.
            Focus = false;
            Focus = true;
        }


        public void UpdatePositionFromEditLabel()
        {
            if(EditLabel == null)
            {
                return; // we will be eventually destroyed
            }

            var labelRect = EditLabel.ScreenRect;
            EditLabel.GetContentExtent(out var editLabelWidth, out var editLabelHeight);

            // Content extent is fractional; adding 0.5 before the int cast rounds to nearest, so
            // 12.6 becomes 13 and 12.4 becomes 12.
            labelRect.Width = (int)(editLabelWidth + 0.5f);
            labelRect.Height = (int)(editLabelHeight + 0.5f);

            // Elements 0 and 3 of the screen matrix are its X and Y scale factors, so the editor
            // draws text at the label's zoom.
            Scale = new PointF(EditLabel.ScreenMatrix.Elements[0], EditLabel.ScreenMatrix.Elements[3]);

            // The label's screen rect includes the main window's scroll offset; subtracting it
            // gives the position in window coordinates.
            labelRect.X -= _mainWindow.Scroll.X;
            labelRect.Y -= _mainWindow.Scroll.Y;
            Resize(labelRect);

            // we don't want to do a MoveToFitText here because it may change the size and thus the coordinate conversions
        }

        public override ScriptEventType SupportedEventTypes
        {
            get
            {
                return ScriptEventType.None;
            }
        }

        public override ScriptEventType DefaultEventType
        {
            get
            {
                return ScriptEventType.None;
            }
        }

        /// <summary>
        /// Chance to override cursor shape for a click at this point.  If a point set bInEditableArea to true
        /// then the base class will ignore input at that point
        /// </summary>
        /// <param name="p">point in client space</param>
        /// <param name="bInDesignMode">true if we're in design mode</param>
        /// <param name="cursor">cursor for this point</param>
        /// <param name="bInEditableArea">false means this point area is not shielded from input</param>
        public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
        {
            if(ClientRect.Contains(p) && EditInPlaceClientContains(p.X, p.Y))
            {
                bInEditableArea = true;
                cursor = AtomCursors.IBeam;
            }
        }

        /// <summary>
        /// Receive notification of the next edit in state if we were requested to 
        /// do it in EditInPlaceObject transitions.
        /// </summary>
        /// <param name="eCmd">The command requested</param> 
        /// <param name="p">the mouse location, which may not be relevant to all transitions</param> 
        /// <returns>the in place edit object, which can and should be ignored in this case</returns>
        public override Atom EditInPlace(EditInPlaceCmd eCmd, Point p)
        {
            Atom retVal = base.EditInPlace(eCmd, p);
            // Justification is written back to the label only on Finish, and only for a value that
            // was actually set.
            if(eCmd == EditInPlaceCmd.Finish)
            {
                if(_editLabelHorzJust.HasValue)
                {
                    EditLabel.HorzJust = _editLabelHorzJust.Value;
                }

                if(_editLabelVertJust.HasValue)
                {
                    EditLabel.VertJust = _editLabelVertJust.Value;
                }
            }

            return retVal; // ignored
        }


        /// <summary>
        /// From WM_KEYDOWN/UP
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            if(e.Control)
            {
                // Ctrl+D, O, Q, S and W are swallowed here and never reach the base handler while
                // a label is being edited.
                if(e.KeyCode == Keys.D || e.KeyCode == Keys.O || e.KeyCode == Keys.Q || e.KeyCode == Keys.S || e.KeyCode == Keys.W)
                {
                    return;
                }
            }

            base.OnKeyDown(e);
        }

        public override void OnSysButtonDown(SysButton eBtn)
        {
            // We don't want the user to save while editing a label
            if(eBtn == SysButton.Save)
            {
                return;
            }

            base.OnSysButtonDown(eBtn);
        }

        /// <summary>
        /// overridable
        /// can be used for hit testing EditInPlace
        /// </summary>
        public override bool EditInPlaceClientContains(int x, int y)
        {
            // don't cancel on clicks outside message window, like the base class does
            return MouseCapture || !OutsideOfText(x, y);
        }

        /// <summary>
        /// Are we automatically processing and updating content as the user interacts with us
        /// The main reason we override this is to prevent WM_EDITUPDATE messages back to the host (AtomRootView)
        /// We know we are working in window space so we don't need those messages and it causes thrash on the
        /// mouse cursor as we switch back and forth.
        /// </summary>
        protected override bool Autoprocessing  
        {
            get
            {
                return false; // prevents WM_EDITUPDATE
            }
        }

        public override bool VisibleSelection
        {
            get
            {
                return false;
            }
        }

        public override Rectangle ClientRect
        {
            get
            {
                return LocalRect;
            }
        }

        public override bool AcceptsFocusNow()
        {
            return true;
        }

        #region Private Methods

        /// <summary>
        /// See if the coordinate falls outside the underlying text
        /// We use this to cancel edits in place as the user clicks off the text
        /// </summary>
        /// <param name="x">client x</param> 
        /// <param name="y">client y</param> 
        /// <returns>true if we are outside the text</returns>
        private bool OutsideOfText(int x, int y)
        {
            TextPosition textPosition = XYToPosition(x, y, false);
            return textPosition == null;
        }

        /// <summary>
        /// Enter commits the edit, but Shift+Enter goes to the base handler, which can insert a
        /// line break.
        /// </summary>
        public override bool KeyCompletesEditInPlace(KeyEventArgs e)
        {
            return e.KeyCode == Keys.Return && ((KeyState.ModifierKeys & Keys.Shift) != Keys.Shift);
        }

        /// <summary>
        /// Escape cancels the edit unless Ctrl is held.
        /// </summary>
        public override bool KeyCancelsEditInPlace(KeyEventArgs e)
        {
            return e.KeyCode == Keys.Escape && ((KeyState.ModifierKeys & Keys.Control) != Keys.Control);
        }

        #endregion
    }
}
