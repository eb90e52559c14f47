/*
 * Decides how a smart symbol dropped on a button is placed, partly carries that placement out, and
 * reports the choice as a ButtonPlacementOpResult. ExecuteOp tests three cases in order: the
 * symbol already belongs to the button, the button has no symbol, or the button already has one.
 * In the last case a Yes/No/Cancel dialog chooses between adding, converting and replacing. Before
 * a symbol is kept, EmbedMySymbolsItem may swap its reference for a new media-cache image.
 */
using System.Drawing;
using System.Resources;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.AtlasCore.AppManager.Ops
{
    public class ButtonSymbolPlacementOp
    {
        /// <summary>
        /// With every target null, ExecuteOp matches no case and returns Canceled.
        /// </summary>
        public ButtonSymbolPlacementOp()
        {
            ParentButton = null;
            ChildSmartSym = null;
            OrigParent = null;
        }

        private Button ParentButton { get; set; }
        private SmartSym ChildSmartSym { get; set; }
        /// <summary>
        /// Only the three-argument constructor sets this. When it is null, the first case in
        /// ExecuteOp is skipped and InsertAtPos receives null.
        /// </summary>
        private AtomOpen OrigParent { get; set; }

        /// <summary>
        /// Each ExecuteOp call first resets this to Canceled. That value is returned when no case
        /// matches or when the dialog gives none of Yes, No or Cancel.
        /// </summary>
        private ButtonPlacementOpResult OpResult;

        public ButtonSymbolPlacementOp(Button parentButton, SmartSym childSmartSym, AtomOpen origParent)
        {
            ParentButton = parentButton;
            ChildSmartSym = childSmartSym;
            OrigParent = origParent;
        }

        public ButtonSymbolPlacementOp(Button parentButton, SmartSym childSmartSym)
        {
            ParentButton = parentButton;
            ChildSmartSym = childSmartSym;
            OrigParent = null;
        }

        public ButtonPlacementOpResult ExecuteOp()
        {
            OpResult = ButtonPlacementOpResult.Canceled;
            // This compares a Button with an AtomOpen by reference, so it is true only when the
            // target button is the symbol's original parent.
            if (ChildSmartSym != null && OrigParent != null && ParentButton == OrigParent)
            {
                ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                OpResult = ButtonPlacementOpResult.AddTo;
                return OpResult;
            }

            // A button with no symbol of its own takes the dropped one as a replacement without
            // asking.
            if (ParentButton != null && ParentButton.SymbolRef == null)
            {
                ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                OpResult = ButtonPlacementOpResult.Replace;
                return OpResult;
            }

            // This is reached only when the button already has a symbol and the dropped one is not
            // yet its child; other button types fall through with Canceled.
            if (ParentButton != null && ParentButton.SymbolRef != null && ChildSmartSym != null && ChildSmartSym.Parent != ParentButton)
            {
                if (ParentButton.ButtonType == ButtonType.Standard || ParentButton.ButtonType == ButtonType.Group)
                {
                    // The title, body and button labels are passed as key strings, two of them
                    // built by rv. The array lists cancel, replace and add-to in that order.
                    DialogReturn result = MessageBox.Show(rv("body"), rv("title"), MessageBoxButtons.YesNoCancel, new string[3] { "dialogButton.cancel", rv("buttons.replace"), rv("buttons.addTo") });
                    if (result == DialogReturn.Yes && ParentButton.ButtonType == ButtonType.Group)
                    {
                        ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                        // An oversized symbol becomes a square half the button's larger side when
                        // that side is at least 100, otherwise 50 by 50. For example, a 120 by 200
                        // client rect gives 100 by 100, and 80 by 60 gives 50 by 50.
                        if (ChildSmartSym.Size.Width >= ParentButton.ClientRect.Width || ChildSmartSym.Size.Height >= ParentButton.ClientRect.Height)
                        {
                            if (ParentButton.ClientRect.Height >= ParentButton.ClientRect.Width && ParentButton.ClientRect.Height >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Height / 2, ParentButton.ClientRect.Height / 2);
                            }
                            else if (ParentButton.ClientRect.Width >= ParentButton.ClientRect.Height && ParentButton.ClientRect.Width >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Width / 2, ParentButton.ClientRect.Width / 2);
                            }
                            else
                            {
                                ChildSmartSym.Size = new Size(50, 50);
                            }
                        }

                        ChildSmartSym.SymbolLayout = SmartSymLayout.SymbolOnly;
                        OpResult = ButtonPlacementOpResult.AddTo;
                        return OpResult;
                    }

                    // Converting a normal button to a symbol button: the old label text is kept as
                    // a child Label before the layout switches to SymbolOnly.
                    if (result == DialogReturn.Yes)
                    {
                        // The font, formatting, plain text and current smart symbol are all read
                        // before the button's layout and type change below.
                        FontDescr font = ParentButton.PropertyFont;
                        TextFormatting tf = ParentButton.GetTextFormattingStyle();
                        string oldText = ParentButton.GetText(GetTextType.Plain, false, false, false);
                        // A label is made only when the old symbol label was showing and had
                        // non-blank text.
                        bool checkLabelCreationNecessity = ParentButton.SmartSymbol.IsLabelVisible && !string.IsNullOrWhiteSpace(oldText);
                        SmartSym smartSym = ParentButton.SmartSymbol;
                        int iSpace = 0;
                        int iPosY = 0;
                        // The label width is the client width less one border on each side, so a
                        // width of 150 with a border of 2 gives 146.
                        int nbWidth = ParentButton.ClientRect.Width - 2 * (int)ParentButton.BorderWidth;
                        if (ParentButton.SymbolLayout == SmartSymLayout.BottomCenter || ParentButton.SymbolLayout == SmartSymLayout.TopCenter)
                        {
                            // With BottomCenter the label goes near the bottom: height minus twice
                            // the font point size minus the border. For example, 200 - 2*12 - 2 =
                            // 174.
                            iSpace = ParentButton.SymbolLayout == SmartSymLayout.BottomCenter ? (int)(ParentButton.ClientRect.Height - font.PtSize * 2 - (int)ParentButton.BorderWidth) : 0;
                        }

                        // X comes from iPosY, which stays 0, and Y is iSpace. The height is the
                        // point size plus 10, so 22 for a 12 pt font.
                        Rectangle textRect = new Rectangle(iPosY, iSpace, nbWidth, (int)font.PtSize + 10);
                        ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                        ChildSmartSym.SymbolLayout = SmartSymLayout.SymbolOnly;
                        ParentButton.SymbolLayout = SmartSymLayout.SymbolOnly;
                        // From here the button is a Group, so a later Yes on it takes the Group
                        // branch above.
                        ParentButton.ButtonType = ButtonType.Group;
                        if (checkLabelCreationNecessity)
                        {
                            Label label = new Label(ParentButton.MainWindow, oldText, tf, HorizontalJust.Center, VerticalJust.Center, textRect);
                            ParentButton.AddChild(label);
                            label.HorizontalAlignment = HorizontalAlign.Center;
                            label.AutoGrow = AutogrowLabel.Height;
                        }

                        // This reduces to iSpace. With BottomCenter it is the label offset (174 in
                        // the example above); with any other layout it is 0, which is raised to
                        // 50.
                        int textHeight = ParentButton.ClientRect.Height - (ParentButton.ClientRect.Height - iSpace);
                        if (textHeight > 50)
                        {
                            smartSym.Size = new Size(smartSym.Size.Width, textHeight);
                        }
                        else
                        {
                            textHeight = 50;
                            smartSym.Size = new Size(smartSym.Size.Width, 50);
                        }

                        // Only the position object is reused: X and Y are overwritten so the child
                        // sits at the inner top-left corner, just inside the border.
                        AtomInsertPos insertPos = ParentButton.GetInsertPos(ParentButton.ScreenRect);
                        if (ChildSmartSym.Size.Width >= ParentButton.ClientRect.Width || ChildSmartSym.Size.Height >= ParentButton.ClientRect.Height)
                        {
                            if (ParentButton.ClientRect.Height >= ParentButton.ClientRect.Width && ParentButton.ClientRect.Height >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Height / 2, ParentButton.ClientRect.Height / 2);
                            }
                            else if (ParentButton.ClientRect.Width >= ParentButton.ClientRect.Height && ParentButton.ClientRect.Width >= 100)
                            {
                                ChildSmartSym.Size = new Size(ParentButton.ClientRect.Width / 2, ParentButton.ClientRect.Width / 2);
                            }
                            else
                            {
                                // The shrink rule matches the Group branch, but the small-button
                                // fallback is the text height computed above instead of 50.
                                ChildSmartSym.Size = new Size(textHeight, textHeight);
                            }
                        }

                        insertPos.X = (int)ParentButton.BorderWidth;
                        insertPos.Y = (int)ParentButton.BorderWidth;
                        ParentButton.InsertAtPos(ChildSmartSym, insertPos, OrigParent);
                        ParentButton.Invalidate();
                        // Unlike AddTo, this result comes after the child has already been
                        // inserted and the button invalidated here.
                        OpResult = ButtonPlacementOpResult.AddToHandled;
                    }
                    else if (result == DialogReturn.No)
                    {
                        OpResult = ButtonPlacementOpResult.Replace;
                        if (ParentButton.ButtonType == ButtonType.Group)
                        {
                            // Replacing on a symbol button removes its children and returns it to
                            // a normal BottomCenter button.
                            ParentButton.RemoveChildren(true);
                            ParentButton.SymbolLayout = SmartSymLayout.BottomCenter;
                            ParentButton.ButtonType = ButtonType.Standard;
                        }
                    }
                    else if (result == DialogReturn.Cancel)
                    {
                        OpResult = ButtonPlacementOpResult.Canceled;
                    }
                }
            }

            return OpResult;
        }

        /// <summary>
        /// In design mode, a library symbol with an id of 1000000 or more is copied into the
        /// project's media as a linked image, so the button no longer depends on the library entry.
        /// </summary>
        private static SymbolReference EmbedMySymbolsItem(SymbolReference symbolRef, Atom.Atom parentButton)
        {
            // A null reference, a null identifier or a missing button returns the input unchanged,
            // and so does any mode other than Design.
            if (symbolRef?.Identifier == null || parentButton == null)
            {
                return symbolRef;
            }

            if (parentButton.AppMngr.AppUI.CurrentWindow.Mode != ApplicationMode.Design)
            {
                return symbolRef;
            }

            // The id is the second colon-separated part when it parses; otherwise the whole
            // identifier is parsed, and a failed parse leaves id at 0. For example, "lib:1000005"
            // gives 1000005 and is embedded, while "42" is returned as it is.
            string[] identifierParts = symbolRef.Identifier.Split(':');
            int id;
            if (identifierParts.Length < 2 || !int.TryParse(identifierParts[1], out id))
            {
                int.TryParse(symbolRef.Identifier, out id);
            }

            if (id >= 1000000)
            {
                MpsMediaCacheManager mediaManager = parentButton.AppMngr.AppUI.CurrentWindow.ProjectManager.MediaManager;
                if (mediaManager != null && symbolRef != null)
                {
                    // The library bitmap at its native size is stored under a fresh GUID name. A
                    // null or empty id from the cache keeps the original reference.
                    string imageId = mediaManager.CreateLinkedImage(symbolRef.GetLibraryBitmap(symbolRef.GetNativeSize()), System.Guid.NewGuid().ToString());
                    if (!string.IsNullOrEmpty(imageId))
                    {
                        return new SymbolReference(imageId, 0, mediaManager);
                    }
                }
            }

            return symbolRef;
        }

        /// <summary>
        /// Prefixes the name with the dialog's key namespace, so rv("title") gives
        /// "editor.buttonSymbolReplacement.title".
        /// </summary>
        internal static string rv(string name)
        {
            return "editor.buttonSymbolReplacement." + name;
        }
    }
}
