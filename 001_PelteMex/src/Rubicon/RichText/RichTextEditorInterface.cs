/*
 * Runs a rich text editor made of a hosted MessageWindow. Each LoadEditor call builds a fresh
 * nested Autofac scope that owns the window host, and from that scope it resolves the drawing
 * surface and input interfaces that callers render and type through. Editing commands go straight
 * to the message window, and style changes are wrapped in undo frames. Caret moves outside a
 * selection, selection changes and justification changes publish a TextProps snapshot through
 * TextPropsChanged. Members that dereference the window with ! need LoadEditor to have run first,
 * and Dispose tears down the current scope.
 */
using System;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using Autofac;
using Common.NetStandard;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.RichText
{
    [RubiconObjectProxyable]
    public class RichTextEditorInterface : IDisposable
    {
        /// <summary>
        /// Carries a fresh TextProps snapshot from UpdateTextProperties; Dispose clears all
        /// subscribers.
        /// </summary>
        public event TextPropsChangedEventHandler? TextPropsChanged;

        private AppMngr _appMngr;
        private readonly ILifetimeScope _rootScope;
        /// <summary>
        /// Replaced on each LoadEditor. Disposing it releases the registered host, whose OnRelease
        /// shuts down that host's MainWindow.
        /// </summary>
        private ILifetimeScope? _currentEditorScope;
        private readonly IAtomLookup _atomLookup;
        /// <summary>
        /// This field and the three below are assigned only by LoadEditor, and stay null until it
        /// runs.
        /// </summary>
        private AtomMainWindowHost? _atomWindowHost;
        private MessageWindow? _messageWindow;
        private ActivityDrawingSurfaceInterface? _drawingSurfaceInterface;
        private IInputInterface? _inputInterface;
        
        public RichTextEditorInterface(AppMngr appMngr, IAtomLookup atomLookup, ILifetimeScope rootScope)
        {
            _appMngr = appMngr;
            _rootScope = rootScope;
            _atomLookup = atomLookup;
        }

        public void LoadEditor(string markup, string ownerAtomId)
        {
            //create a nested scope for this editor instance
            _currentEditorScope?.Dispose();
            // Autofac runs this configuration callback while building the scope. The window fields
            // are therefore set before the Resolve calls below.
            _currentEditorScope = _rootScope.BeginLifetimeScope(builder =>
            {
                //create the atom window -- with the root scope
                _atomWindowHost = new AtomMainWindowHost(_appMngr, _rootScope.Resolve<ITextMeasurementService>());
                _messageWindow = new MessageWindow(_atomWindowHost.MainWindow)
                {
                    ForceFocus = true,
                    SymbolMode = SymbolMode.Off,
                    BoundingBox = new System.Drawing.Rectangle(0, 0, 0, 0)
                };
                _messageWindow.Clear();
                _messageWindow.AudioCue = " ";
                _atomWindowHost.SetHostedAtom(_messageWindow);
                _messageWindow.SpellMode = MessageWindowSpellMode.Show;
                _messageWindow.InsertText(markup);
                _messageWindow.Focus = true;
                _messageWindow.MoveCursor(CursorMove.DocumentEnd); //reset the cursor to the end, just as a precaution
                _messageWindow.RefreshSpelling();
                _messageWindow.SpeakOnEntry = false;
                _messageWindow.Autocapitalize = false;
                _messageWindow.Autospace = false;
                _messageWindow.ClearAfterSpeech = false;
                _messageWindow.BorderWidth = 0;
                _messageWindow.ScrollMode = MessageWindowScrollMode.Page;
                // If no owner atom is found, the window keeps its default background.
                var ownerAtom = _atomLookup.FindAtomById(ownerAtomId);

                if (ownerAtom != null)
                {
                    _messageWindow.BgColor = ownerAtom.BgColor.CurVal;
                    _messageWindow.BgGradientColor = ownerAtom.BgGradientColor;
                    _messageWindow.BgGradient = ownerAtom.BgGradient;
                }

                // This reads the properties after the cursor has moved to the document end, so the
                // symbol mode follows the text at the end of the loaded markup.
                var props = GetTextProps();
                _messageWindow.SymbolMode = props.Symbolate ? SymbolMode.On : SymbolMode.Off;

                // These handlers feed TextPropsChanged for the window created by this load.
                _messageWindow.CurrentPosChanged += HandleCurrentPositionChange;
                _messageWindow.SelectionChanged += HandleSelectionChanged;
                
                //register the MainWindow in the new scope (needed by the drawing surface interface, which is
                //created in this new scope)
                builder.RegisterInstance(_atomWindowHost).AsSelf().As<MainWindowHostBase>()
                    .SingleInstance().OnRelease(m =>
                {
                    m.MainWindow.Shutdown();
                });
            });
            // This resolve succeeds only because the host was registered in this scope above.
            _drawingSurfaceInterface =
                _currentEditorScope.Resolve<ActivityDrawingSurfaceInterface>();
            // The host is also passed explicitly as the MainWindowHostBase parameter. It cannot be
            // null here because the configuration callback has already run.
            _inputInterface = _currentEditorScope.Resolve<InputInterface>(
                new TypedParameter(typeof(MainWindowHostBase), _atomWindowHost!));
        }

        /// <summary>
        /// Returns null before LoadEditor, despite the non-nullable return type.
        /// </summary>
        public ActivityDrawingSurfaceInterface GetDrawingSurfaceInterface() =>
            _drawingSurfaceInterface!;

        public IInputInterface GetInputInterface() => _inputInterface!;

        /// <summary>
        /// Returns null when no editor is loaded, while the other text getters dereference the
        /// window directly.
        /// </summary>
        public string? GetMarkedUpText() =>
            _messageWindow?.GetText(GetTextType.DocumentMarkup, true, true, true); 

        public string GetContentText() =>
            _messageWindow!.GetText(GetTextType.TextMarkup, false, true, false); 

        /// <summary>
        /// Plain text is read from the window's TextContent rather than from the window itself.
        /// </summary>
        public string GetReadableText() => _messageWindow!.TextContent.GetText(GetTextType.Plain, false, false, false);

        public TextProps GetTextProps()
        {
            // Reads the properties at the current caret or selection through an out parameter,
            // then converts them to TextProps.
            _messageWindow!.GetTextProperties(out var props);
            return MapTextProps(props);
        }

        public void Undo()
        {
            // Checking CanUndo first makes an empty undo history a no-op; Redo below follows the
            // same rule.
            if (_messageWindow!.CanUndo())
                _messageWindow.Undo();
        }
        public void Redo()
        {
            if (_messageWindow!.CanRedo())
                _messageWindow.Redo();
        }

        public void Cut() =>
            _messageWindow!.CutToClipboard();

        public void Copy() =>
            _messageWindow!.CopyToClipboard();

        public void Paste() =>
            _messageWindow!.PasteFromClipboard();

        public void ToggleBold() =>
            _messageWindow!.ToggleFontStyle(TextFontStyle.Bold);

        public void ToggleUnderline() =>
            _messageWindow!.ToggleFontStyle(TextFontStyle.Underline);
        
        public void ToggleItalic() =>
            _messageWindow!.ToggleFontStyle(TextFontStyle.Italic);

        public void SetHorizontalJustification(HorizontalJust hJust)
        {
            // One undo frame makes this change a single undo step. Choosing the current
            // justification again resets it to the default. Example: with Center set, passing
            // Center gives eHorzJustDefault, while passing Left gives Left.
            using (DoWithUndoFrame())
            {
                _messageWindow!.HorzJust = _messageWindow.HorzJust != hJust ? hJust : HorizontalJust.eHorzJustDefault;
            }
            // Runs after the undo frame closes, then moves the caret to the document end. The
            // vertical version below follows the same order.
            UpdateTextProperties();
            ResetCursor();
        }
        public void SetVerticalJustification(VerticalJust vJust)
        {
            using (DoWithUndoFrame())
            {
                _messageWindow!.VertJust = _messageWindow.VertJust != vJust ? vJust : VerticalJust.eVertJustDefault;
            }
            UpdateTextProperties();
            ResetCursor();
        }

        public void SetSelectedTextColor(System.Drawing.Color color)
        {
            // The using declaration closes the undo frame at the end of the method, even if the
            // call throws. These setters do not call UpdateTextProperties themselves.
            using var undoFrame = DoWithUndoFrame();
            _messageWindow!.SetSelectedTextColor(color);
        }
        public void SetSelectedTextBackgroundColor(System.Drawing.Color color)
        {
            using var undoFrame = DoWithUndoFrame();
            _messageWindow!.SetSelectedTextBkgColor(color);
        }

        public void SetSelectedTextFontSize(float size)
        {
            using var undoFrame = DoWithUndoFrame();
            _messageWindow!.SetSelectedFontSize(size);
        }

        public void SetSelectedFontFamily(string family)
        {
            using var undoFrame = DoWithUndoFrame();
            _messageWindow!.SetSelectedFontFace(family);
        }

        public void ToggleSymbolate()
        {
            using var undoFrame = DoWithUndoFrame();
            // Flips the mode based on the window's current Symbolate value.
            _messageWindow!.SymbolMode = _messageWindow.Symbolate ? SymbolMode.Off : SymbolMode.On;
        }


        public void ResetCursor() => _messageWindow!.MoveCursor(CursorMove.DocumentEnd);

        private void HandleCurrentPositionChange(object? sender, TextPosition position)
        {
            //only update if it's not part of selection
            if (_messageWindow!.HasSelection())  
                return;
            UpdateTextProperties();
        }

        private void HandleSelectionChanged(object? sender, TextPosition selectionStart, TextPosition selectionEn)
        {
            UpdateTextProperties();
        }

        private void UpdateTextProperties()
        {
            // Properties are read at the moment of the event, so subscribers get the state after
            // the change.
            _messageWindow!.GetTextProperties(out var props);
            TextPropsChanged?.Invoke(MapTextProps(props));
        }

        private TextProps MapTextProps(TextProperties props)
        {
            // Each field is copied one by one from TextProperties, so a new text property has to
            // be added both to TextProps and to this mapping.
            return new TextProps
            {
                Bold = props._bold,
                Italic = props._italic,
                Underline = props._underline,
                Strikeout = props._strikeout,
                SpeechStyle = props._speechStyle,
                Symbolate = props._symbolate,
                Slot = props._slot,
                FontSize = props._fontSize,
                FontName = props._fontName,
                HorizontalJust = props._hJust,
                VerticalJust = props._vJust,
                HasBullet = props._hasBullet,
                BulletChar = props._bulletChar,
                TextColor = props._textColor,
                TextBackgroundColor = props._textBackgroundColor
            };
        }

        private IDisposable DoWithUndoFrame()
        {
            // The frame opens at once. The returned disposable calls CloseUndoFrame, so a using
            // block pairs each open with a close.
            _messageWindow!.OpenUndoFrame();
            return new Disposer(() => _messageWindow!.CloseUndoFrame());
        }
        /// <summary>
        /// Suspends drawing, drops the host and disposes the editor scope; throws if
        /// LoadEditor never ran, since the drawing surface is then null.
        /// </summary>
        public void Dispose()
        {
            _atomWindowHost?.MainWindow?.SuspendDrawing();
            _atomWindowHost = null;
            _drawingSurfaceInterface!.Dispose();
            _currentEditorScope?.Dispose();
            _currentEditorScope = null;
            TextPropsChanged = null;
        }

    }
    
    /// <summary>
    /// A plain snapshot of text properties passed out through GetTextProps and TextPropsChanged.
    /// Setting its values does not change the editor.
    /// </summary>
    public class TextProps
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strikeout { get; set; }
        public bool SpeechStyle { get; set; }
        public bool Symbolate { get; set; }
        public bool Slot { get; set; }
        public float FontSize { get; set; }
        public string? FontName { get; set; }
        public HorizontalJust HorizontalJust { get; set; }
        public VerticalJust VerticalJust { get; set; }
        public bool HasBullet { get; set; }
        public char BulletChar { get; set; }
        public System.Drawing.Color TextColor { get; set; }
        public System.Drawing.Color TextBackgroundColor { get; set; }
    }
}
