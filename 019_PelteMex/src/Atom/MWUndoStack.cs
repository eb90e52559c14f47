/*
 * Records edits made to a MessageWindow as undoable actions and replays them backwards or
 * forwards. Callers bracket each edit with OpenFrame and CloseFrame and call the Register methods
 * in between. Each Register method builds an action that snapshots what it needs (markup, formats
 * or justifications) and keeps positions as paragraph index plus offset. Frames sit on a stack of
 * at most 32, with a pointer marking the last applied frame. Undo runs a frame's actions newest
 * first against the window, and Redo runs them oldest first. While either runs, a shared flag
 * makes the stack ignore frame and registration calls the window makes back into it.
 */
using System;
using System.Collections.Generic;
using Brevity;
using Microsoft.Extensions.Logging;

namespace PelteMex.Atom
{
    //--------------------------------------------------------------------------
    /// <summary>
    /// This is a class to model an undo stack for MessageWindow editing
    /// </summary>
    public class MWUndoStack
    {
        //------------------------------------------------------------------
        #region Public methods - construction
        //------------------------------------------------------------------
        /// <summary>
        /// Standard constructor
        /// </summary>
        public MWUndoStack(MessageWindow mw)
        {
            // A pointer of -1 means no frame is current, so CanUndo is false and CurrentStackFrame
            // returns null.
            _stkPtr = -1;
            _undoLevel = 0;
            _isUndoing = false;
            _frames = new List<MWUndoFrame>();
            _mw = mw;
        }
        /// <summary>
        /// Create a copy of an undo stack
        /// </summary>
        public MWUndoStack CreateCopy(MessageWindow mw)
        {
            // Frames and their actions are deep-copied through CreateCopy and bound to the given
            // window; the replay flag is not copied, so the copy starts out not undoing.
            MWUndoStack copyOf = new MWUndoStack(mw);
            copyOf.StackPtr = _stkPtr;
            copyOf.UndoLevel = _undoLevel;
            foreach (MWUndoFrame frame in _frames)
            {
                copyOf.Frames.Add(frame.CreateCopy());
            }
            return copyOf;
        }
        #endregion

        //------------------------------------------------------------------
        #region Public methods
        //------------------------------------------------------------------
        /// <summary>
        /// Start a new undo frame
        /// </summary>
        /// <param name="isKeyFrame">True if we're entering a new editing mode</param>
        public void OpenFrame(bool isKeyFrame)
        {
            // OpenFrame and CloseFrame both return early during replay, so edits the window makes
            // inside Undo or Redo neither push frames nor change the nesting level, which keeps
            // the level balanced.
            if (_isUndoing)
                return;
            // The level is incremented before the test, so only the outermost call (seeing 0) goes
            // on to create a frame, and nested calls just raise the count; CloseFrame must be
            // called once for every OpenFrame.
            if (_undoLevel++ > 0)
                return;

            // A new edit discards every frame above the pointer, so after this call Frames.Count
            // equals StackPtr + 1.
            ClearRedo();

            // A key frame opened while the current frame is already a key frame reuses that frame
            // instead of pushing another; with RegisterInsert's extension, this folds a run of
            // key-frame typing into one undo step. The level has already been raised and redo
            // cleared.
            if (isKeyFrame && CurrentStackFrame() != null && CurrentStackFrame().IsKeyFrame)
                return;

            // At the limit the oldest frame is dropped and the pointer stays put: with 32 frames
            // and pointer 31, removal leaves 31, the Add makes 32 again, and pointer 31 now names
            // the new frame. Below the limit, the pointer moves to the index the Add will fill.
            if (_frames.Count == maximumStackSize)
                _frames.RemoveAt(0);
            else
                ++_stkPtr;
            _frames.Add(new MWUndoFrame(isKeyFrame));
        }
        /// <summary>
        /// Close an undo frame
        /// </summary>
        public void CloseFrame()
        {
            if (_isUndoing)
                return;
            // An unmatched close is an error, not ignored, because it would drive the level below
            // zero.
            if (_undoLevel == 0)
            {
                throw new InvalidOperationException("Message window undo : CloseFrame without matching OpenFrame");
            }
            // Only the outermost close checks the frame: if no action was registered, the frame is
            // removed and the pointer drops back, so an edit that changed nothing leaves no undo
            // step.
            if (--_undoLevel == 0 && (CurrentStackFrame().Actions == null || CurrentStackFrame().Actions.Count == 0))
            {
                // In this case we've made no changes since opening frame, so can
                // discard it
                _frames.RemoveAt(_stkPtr--);
            }
        }
        /// <summary>
        /// Test whether we can undo the most recent edit
        /// </summary>
        public bool CanUndo()
        {
            // The pointer indexes the last applied frame, and -1 means every stored frame, if any,
            // has been undone.
            return _stkPtr >= 0;
        }
        /// <summary>
        /// Test whether we can redo the most recently undone edit
        /// </summary>
        public bool CanRedo()
        {
            // Note that we don't actually clear the redo list till we add a new entry
            return _frames.Count > _stkPtr + 1;
        }
        /// <summary>
        /// Undo the most recent edit
        /// </summary>
        public void Undo()
        {
            // Re-entrant calls during replay and calls with nothing to undo do nothing.
            if (_isUndoing || _stkPtr < 0) return;
            // The flag is set before replay so that the window's own Register, OpenFrame and
            // CloseFrame calls made by the actions are ignored; the finally block clears it even
            // if an action throws.
            _isUndoing = true;

            try
            {
                CurrentStackFrame().Undo(_mw);
                // The pointer moves down only after the frame's Undo returns, so a throwing action
                // leaves the pointer on that frame.
                --_stkPtr;
            }
            finally
            {
                _isUndoing = false;
            }
        }
        /// <summary>
        /// Redo the most recently undone edit
        /// </summary>
        public void Redo()
        {
            if (_isUndoing || !CanRedo()) return;
            _isUndoing = true;

            try
            {
                // The pointer moves up first because CurrentStackFrame reads the frame at the
                // pointer, which must be the next undone frame.
                ++_stkPtr;
                CurrentStackFrame().Redo(_mw);
            }
            finally
            {
                _isUndoing = false;
            }
        }
        /// <summary>
        /// Flush the undo stack
        /// </summary>
        public void ClearUndo()
        {
            // The pointer and nesting level are reset and every frame is dropped; the replay flag
            // is left as it is.
            _stkPtr = -1;
            _undoLevel = 0;
            _frames.Clear();
        }
        /// <summary>
        /// Flush the redo stack
        /// </summary>
        public void ClearRedo()
        {
            // If there is nothing above the pointer, nothing happens. With pointer -1, every frame
            // is a redo frame and all are cleared. Otherwise, for example with 5 frames and
            // pointer 2, RemoveRange(3, 2) leaves frames 0 to 2.
            if (CanRedo() == false)
                return;
            else if (_stkPtr < 0)
            {
                _frames.Clear();
                return;
            }
            _frames.RemoveRange(_stkPtr + 1, _frames.Count - (_stkPtr + 1));
        }
        #endregion

        //------------------------------------------------------------------
        #region Public registration methods
        //------------------------------------------------------------------
        /// <summary>
        /// Register an insert action
        /// </summary>
        /// <param name="text">text inserted</param>
        public void RegisterInsert(string text, TextPosition p1, TextPosition p2)
        {
            // Every Register method ignores calls during replay and calls made when no frame is at
            // the pointer; otherwise it appends its action to the frame at the pointer.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            // Inserts into a key frame whose only action is an insert are merged: typing "a" then
            // "b" in successive reused key frames leaves one action with Text "ab", the start of
            // "a" and the end passed with "b", so one undo removes both.
            if (f.IsKeyFrame && f.Actions != null && f.Actions.Count == 1 && f.Actions[0] is MWInsertUndoAction)
            {
                ((MWInsertUndoAction)f.Actions[0]).Extend(text, p2);
                return;
            }
            f.AddAction(new MWInsertUndoAction(text, p1, p2));
        }

        /// <summary>
        /// This overload takes positions already stored as paragraph index and offset, and it
        /// follows the same merging rule as the TextPosition overload.
        /// </summary>
        public void RegisterInsert(string text, MWUndoPosition p1, MWUndoPosition p2)
        {
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            if (f.IsKeyFrame && f.Actions != null && f.Actions.Count == 1 && f.Actions[0] is MWInsertUndoAction)
            {
                ((MWInsertUndoAction)f.Actions[0]).Extend(text, p2);
                return;
            }
            f.AddAction(new MWInsertUndoAction(text, p1, p2));
        }
        /// <summary>
        /// Register a delete action
        /// </summary>
        public void RegisterDelete(TextPosition p1, TextPosition p2, bool fromBackspace = false)
        {
            // The action reads the markup between p1 and p2 when it is built, and Undo reinserts
            // exactly that, so the call belongs before the text is removed; fromBackspace only
            // changes where Undo leaves the caret.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWDeleteUndoAction(p1, p2, fromBackspace));
        }
        /// <summary>
        /// Register a text format action
        /// </summary>
        public void RegisterTextFormat(TextPosition p1, TextPosition p2, TextFormatting format)
        {
            // The action keeps a copy of the new format and the range's markup as read now, and
            // Undo puts that markup back.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWTextFormatUndoAction(p1, p2, format));
        }
        /// <summary>
        /// Register a speech style action
        /// </summary>
        public void RegisterSpeechStyle(TextPosition p1, TextPosition p2, PelteMex.Core.SpeechStyle style)
        {
            // The action keeps a copy of the style and the range's markup as read now; Undo
            // restores the markup and Redo reapplies the style.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWSpeechStyleUndoAction(p1, p2, style));
        }
        /// <summary>
        /// Only the range is passed, and the markup read now becomes the snapshot that the action
        /// swaps in and out on each Undo and Redo.
        /// </summary>
        public void RegisterChangeTextFormat(TextPosition p1, TextPosition p2)
        {
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWChangeTextFormatUndoAction(p1, p2));
        }
        /// <summary>
        /// Register a horizontal justification action
        /// </summary>
        public void RegisterHorzJust(TextPosition p1, TextPosition p2, PelteMex.Core.HorizontalJust hJust)
        {
            // The action records the current justification of each covered paragraph, one entry
            // per paragraph in order.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWHorzJustUndoAction(p1, p2, hJust));
        }
        /// <summary>
        /// Register a vertical justification action
        /// </summary>
        public void RegisterVertJust(PelteMex.Core.VerticalJust vOldJust, PelteMex.Core.VerticalJust vNewJust)
        {
            // Both values come from the caller, and nothing is read from the window here.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWVertJustUndoAction(vOldJust, vNewJust));
        }
        /// <summary>
        /// Register a paragraph formatting action
        /// </summary>
        public void RegisterParaFormat(TextPosition p1, TextPosition p2, ParaFormatting format)
        {
            // The action copies the formatting of every paragraph from the first covered one to
            // the last, regardless of the order of p1 and p2.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWParaFormatUndoAction(p1, p2, format));
        }
        /// <summary>
        /// Register new paragraph
        /// </summary>
        public void RegisterNewParagraph(TextPosition pos)
        {
            // Only the split position is kept; Undo joins at its paragraph index and Redo splits
            // again there.
            if (IsUndoing) return;
            MWUndoFrame f = CurrentStackFrame();
            if (f == null)
                return;
            f.AddAction(new MWNewParaUndoAction(pos));
        }
        #endregion

        //------------------------------------------------------------------
        #region Private methods - utility
        //------------------------------------------------------------------
        /// <summary>
        /// Get current stack head
        /// </summary>
        private MWUndoFrame CurrentStackFrame()
        {
            // The pointer of -1 maps to null, which the Register methods treat as having no open
            // frame.
            if (_stkPtr < 0)
                return null;
            return _frames[_stkPtr];
        }
        #endregion

        //------------------------------------------------------------------
        #region Public Properties
        //------------------------------------------------------------------
        public int StackPtr { get { return _stkPtr; } set { _stkPtr = value; } }
        /// <summary>
        /// The setters do no range check, so StackPtr must stay between -1 and Frames.Count - 1 for
        /// CurrentStackFrame to index safely.
        /// </summary>
        public int UndoLevel { get { return _undoLevel; } set { _undoLevel = value; } }
        /// <summary>
        /// This returns the live list, not a copy; CreateCopy fills a new stack through it.
        /// </summary>
        public List<MWUndoFrame> Frames { get { return _frames; } }
        public bool IsUndoing { get { return _isUndoing; } }

        /// <summary>
        /// Whatever window is set here is the one every action edits on Undo and Redo.
        /// </summary>
        public MessageWindow MsgWnd { get { return _mw; } set { _mw = value; } }
        #endregion

        //------------------------------------------------------------------
        #region Private Data Members
        //------------------------------------------------------------------
        private const int maximumStackSize = 32;
        /// <summary>
        /// This is the window handed to each action's Undo and Redo; actions hold no window of
        /// their own.
        /// </summary>
        private MessageWindow _mw;
        /// <summary>
        /// This is the index in _frames of the last applied frame, from -1 up to Count - 1; frames
        /// above it are redo frames.
        /// </summary>
        private int _stkPtr;
        /// <summary>
        /// This is the nesting depth of open frames; only a change between 0 and 1 creates or
        /// checks a frame.
        /// </summary>
        private int _undoLevel;
        /// <summary>
        /// This is true only while Undo or Redo runs a frame, and it blocks recording of the edits
        /// those actions make.
        /// </summary>
        private bool _isUndoing;
        /// <summary>
        /// Frames are ordered oldest first and capped at 32 by OpenFrame.
        /// </summary>
        private List<MWUndoFrame> _frames;
        #endregion
    }

    #region Undo frame class
    /// <summary>
    /// An undo frame
    /// </summary>
    public class MWUndoFrame
    {
        public MWUndoFrame(bool isKey)
        {
            // A key frame may be reused by the next key-frame OpenFrame instead of a new frame
            // being pushed.
            IsKeyFrame = isKey;
            _actions = new List<MWUndoAction>();
        }
        /// <summary>
        /// Create a copy of the frame
        /// </summary>
        public MWUndoFrame CreateCopy()
        {
            // Each action is copied through its own CreateCopy, so the copy shares no action
            // objects with this frame.
            MWUndoFrame copyOf = new MWUndoFrame(IsKeyFrame);
            foreach (MWUndoAction act in _actions)
            {
                copyOf.Actions.Add(act.CreateCopy());
            }
            return copyOf;
        }
        /// <summary>
        /// Apply an undo
        /// </summary>
        public void Undo(MessageWindow mw)
        {
            // Actions are undone newest first so each meets the document in the state it left; for
            // example, a format applied to inserted text is reverted before the insert is deleted.
            for (int i = _actions.Count - 1; i >= 0; --i)
                _actions[i].Undo(mw);
        }
        /// <summary>
        /// Apply a redo
        /// </summary>
        public void Redo(MessageWindow mw)
        {
            // Redo replays in recording order, the reverse of Undo.
            foreach (MWUndoAction action in _actions)
                action.Redo(mw);
        }
        /// <summary>
        /// Add an action
        /// </summary>
        internal void AddAction(MWUndoAction action)
        {
            // This is internal so only code in this assembly, such as the stack's Register
            // methods, can add actions.
            _actions.Add(action);
        }
        /// <summary>
        /// Return whether this is the first editing frame since we entered one of
        /// several types of editing mode.
        /// </summary>
        public bool IsKeyFrame { get; set; }

        /// <summary>
        /// Return the list of actions in this undo frame
        /// </summary>
        public List<MWUndoAction> Actions { get { return _actions; } }

        /// <summary>
        /// The list is created in the constructor and never replaced, so Actions is never null for
        /// frames built here.
        /// </summary>
        List<MWUndoAction> _actions;
    }
    #endregion

    #region Undo action classes
    /// <summary>
    /// Base class for undo actions
    /// </summary>
    public abstract class MWUndoAction
    {
        /// <summary>
        /// Apply undo action
        /// </summary>
        public abstract void Undo(MessageWindow mw);
        /// <summary>
        /// Apply redo action
        /// </summary>
        public abstract void Redo(MessageWindow mw);
        /// <summary>
        /// Create a copy of this
        /// </summary>
        public abstract MWUndoAction CreateCopy();
    }
    /// <summary>
    /// Undo action for an insert
    /// </summary>
    public class MWInsertUndoAction : MWUndoAction
    {
        public MWInsertUndoAction(string text, TextPosition p1, TextPosition p2)
        {
            // Positions are kept as paragraph index and offset and turned back into TextPositions
            // against the window's current content on each replay.
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            Text = text;
        }
        public MWInsertUndoAction(string text, MWUndoPosition p1, MWUndoPosition p2)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            Text = text;
        }
        /// <summary>
        /// Undo
        /// </summary>
        public override void Undo(MessageWindow mw)
        {
            // The deleted range runs from the stored start to the stored end, which Extend may
            // have moved past later merged text.
            mw.DeleteRange(_p1.TextPositionOf(mw), _p2.TextPositionOf(mw));
        }
        /// <summary>
        /// Redo
        /// </summary>
        public override void Redo(MessageWindow mw)
        {
            // The whole text, including any merged text, is reinserted at the stored start in one
            // call.
            mw.MoveTo(_p1.TextPositionOf(mw));
            mw.DoInsertText(Text, false);
        }
        /// <summary>
        /// Create a copy of this action
        /// </summary>
        public override MWUndoAction CreateCopy()
        {
            // Passing the stored positions uses the position-copying constructor, so no
            // TextPosition is needed.
            return new MWInsertUndoAction(Text, _p1, _p2);
        }
        internal void Extend(string text, TextPosition p2)
        {
            // The start stays fixed while the end moves and the text grows, so the action always
            // spans the first to the last merged insert.
            _p2 = new MWUndoPosition(p2);
            Text += text;
        }
        internal void Extend(string text, MWUndoPosition p2)
        {
            _p2 = new MWUndoPosition(p2);
            Text += text;
        }
        public string Text { get; set; }
        private MWUndoPosition _p1;
        private MWUndoPosition _p2;
    }
    /// <summary>
    /// Undo action for a delete
    /// </summary>
    public class MWDeleteUndoAction : MWUndoAction
    {
        public MWDeleteUndoAction(TextPosition p1, TextPosition p2, bool fromBS)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            _fromBackspace = fromBS;
            // The removed text is captured as document markup before deletion, which is what Undo
            // reinserts.
            DeletedText = p1.Content.GetText(p1, p2, GetTextType.DocumentMarkup, true, true, true);
        }
        /// <summary>
        /// This constructor leaves DeletedText null; CreateCopy sets it afterwards.
        /// </summary>
        public MWDeleteUndoAction(MWUndoPosition p1, MWUndoPosition p2, bool fromBS)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            _fromBackspace = fromBS;
        }

        public override void Undo(MessageWindow mw)
        {
            TextPosition start = _p1.TextPositionOf(mw);
            // If the start no longer resolves, the text is inserted wherever the caret already is.
            if (start != null)
                mw.MoveTo(start);
            mw.InsertText(DeletedText);
            // For a non-backspace delete the caret is moved back to the start of the restored
            // text, while a backspace leaves it where InsertText put it.
            if (!_fromBackspace)
            {
                TextPosition p1 = _p1.TextPositionOf(mw);
                mw.MoveTo(p1);
            }
        }
        public override void Redo(MessageWindow mw)
        {
            TextPosition p1 = _p1.TextPositionOf(mw);
            // The stored end is advanced by one position, so the deleted range reaches one
            // position past _p2.
            TextPosition p2 = mw.TextContent.NextPosition(_p2.TextPositionOf(mw));
            mw.DeleteRange(p1, p2);
        }
        public override MWUndoAction CreateCopy()
        {
            // DeletedText is passed through an object initializer because the position constructor
            // does not read it.
            return new MWDeleteUndoAction(_p1, _p2, _fromBackspace) { DeletedText = DeletedText };
        }
        public string DeletedText;
        private bool _fromBackspace;
        private MWUndoPosition _p1;
        private MWUndoPosition _p2;
    }
    /// <summary>
    /// Undo action for a text format
    /// </summary>
    public class MWTextFormatUndoAction : MWUndoAction
    {
        public MWTextFormatUndoAction(TextPosition p1, TextPosition p2, TextFormatting format)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            _newFormat = new TextFormatting(format);
            // This is the markup of the range before the new format, which Undo writes back.
            Content = p1.Content.GetText(p1, p2, GetTextType.DocumentMarkup, true, true, true);
        }
        public MWTextFormatUndoAction(MWUndoPosition p1, MWUndoPosition p2, TextFormatting format)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            _newFormat = new TextFormatting(format);
        }
        public override void Undo(MessageWindow mw)
        {
            TextPosition p1 = _p1.TextPositionOf(mw);
            // The range is widened by one position past the stored end before the saved markup
            // replaces the selection.
            TextPosition p2 = mw.TextContent.NextPosition(_p2.TextPositionOf(mw));

            mw.Select(p1, p2);
            mw.InsertText(Content);
        }
        public override void Redo(MessageWindow mw)
        {
            TextPosition p1 = _p1.TextPositionOf(mw);
            // Redo selects exactly the stored range without widening, then applies the copied
            // format.
            TextPosition p2 = _p2.TextPositionOf(mw);
            mw.Select(p1, p2);
            mw.SetTextFormat(_newFormat);
        }
        public override MWUndoAction CreateCopy()
        {
            return new MWTextFormatUndoAction(_p1, _p2, _newFormat) { Content = Content };
        }
        public string Content { get; set; }
        private TextFormatting _newFormat;
        private MWUndoPosition _p1;
        private MWUndoPosition _p2;
    }
    /// <summary>
    /// Undo action for a speech style change
    /// </summary>
    public class MWSpeechStyleUndoAction : MWUndoAction
    {
        public MWSpeechStyleUndoAction(TextPosition p1, TextPosition p2, PelteMex.Core.SpeechStyle style)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            _style = new PelteMex.Core.SpeechStyle(style);
            // This is the markup of the range as read at registration time, which Undo writes back
            // over the same widened range used by the text-format action.
            Content = p1.Content.GetText(p1, p2, GetTextType.DocumentMarkup, true, true, true);
        }
        public MWSpeechStyleUndoAction(MWUndoPosition p1, MWUndoPosition p2, PelteMex.Core.SpeechStyle style)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            _style = new PelteMex.Core.SpeechStyle(style);
        }
        public override void Undo(MessageWindow mw)
        {
            TextPosition p1 = _p1.TextPositionOf(mw);
            TextPosition p2 = mw.TextContent.NextPosition(_p2.TextPositionOf(mw));

            mw.Select(p1, p2);
            mw.InsertText(Content);
        }
        public override void Redo(MessageWindow mw)
        {
            TextPosition p1 = _p1.TextPositionOf(mw);
            TextPosition p2 = _p2.TextPositionOf(mw);
            // The style is set on the content directly, with no selection and no widening of the
            // end.
            mw.TextContent.SetSpeechStyle(p1, p2, _style);
        }
        public override MWUndoAction CreateCopy()
        {
            return new MWSpeechStyleUndoAction(_p1, _p2, _style) { Content = Content };
        }
        public string Content { get; set; }
        private PelteMex.Core.SpeechStyle _style;
        private MWUndoPosition _p1;
        private MWUndoPosition _p2;
    }
    /// <summary>
    /// Undo action for a change text format
    /// </summary>
    public class MWChangeTextFormatUndoAction : MWUndoAction
    {
        public MWChangeTextFormatUndoAction(TextPosition p1, TextPosition p2)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
            Content = p1.Content.GetText(p1, p2, GetTextType.DocumentMarkup, true, true, true);
        }
        public MWChangeTextFormatUndoAction(MWUndoPosition p1, MWUndoPosition p2)
        {
            _p1 = new MWUndoPosition(p1);
            _p2 = new MWUndoPosition(p2);
        }
        public override void Undo(MessageWindow mw)
        {
            TextPosition p1 = _p1.TextPositionOf(mw);
            TextPosition p2 = mw.TextContent.NextPosition(_p2.TextPositionOf(mw));
            // Undo and Redo are the same swap: the range's current markup is read, the stored
            // markup is written, and the read markup is stored. With the snapshot "X" and the
            // document showing "Y", Undo writes X and stores Y, then Redo writes Y and stores X.
            string oldContent = (p1 != null && p2 != null) ? p1.Content.GetText(p1, p2, GetTextType.DocumentMarkup, true, true, true) : Content;

            if (p1 != null && p2 != null)
            {
                mw.Select(p1, p2);
            }
            else
            {
                // If either end fails to resolve, the whole text is replaced; oldContent then
                // equals Content, so the stored snapshot does not change.
                mw.SelectAll();
            }
            mw.InsertText(Content);
            Content = oldContent;
        }
        public override void Redo(MessageWindow mw)
        {
            TextPosition p1 = _p1.TextPositionOf(mw);
            TextPosition p2 = mw.TextContent.NextPosition(_p2.TextPositionOf(mw));
            // This is the same swap as Undo, so repeated Undo and Redo calls keep alternating
            // between the two states.
            string oldContent = (p1 != null && p2 != null) ? p1.Content.GetText(p1, p2, GetTextType.DocumentMarkup, true, true, true) : Content;
            if (p1 != null && p2 != null)
            {
                mw.Select(p1, p2);
            }
            else
            {
                mw.SelectAll();
            }
            mw.InsertText(Content);
            Content = oldContent;
        }
        public override MWUndoAction CreateCopy()
        {
            return new MWChangeTextFormatUndoAction(_p1, _p2) { Content = Content };
        }
        public string Content { get; set; }
        private MWUndoPosition _p1;
        private MWUndoPosition _p2;
    }
    /// <summary>
    /// Undo action for a change paragraph format
    /// </summary>
    public class MWParaFormatUndoAction : MWUndoAction
    {
        public MWParaFormatUndoAction(TextPosition p1, TextPosition p2, ParaFormatting format)
        {
            // The ends are ordered so that the range is the same either way: paragraphs 4 and 2
            // give start 2 and a count of 3 (paragraphs 2, 3 and 4).
            if (p1 <= p2)
            {
                _startIdx = p1.ParaIdx;
                _nParas = p2.ParaIdx + 1 - _startIdx;
            }
            else
            {
                _startIdx = p2.ParaIdx;
                _nParas = p1.ParaIdx + 1 - _startIdx;
            }
            _newFormat = new ParaFormatting(format);
            // The formatting of each paragraph is copied, not referenced, so later edits to the
            // paragraph do not change the snapshot.
            OldFormats = new List<ParaFormatting>(_nParas);
            for (int i = 0; i < _nParas; ++i)
            {
                Paragraph p = p1.Content.NthParagraph(i + _startIdx);
                OldFormats.Add(new ParaFormatting(p.Formatting));
            }
        }
        /// <summary>
        /// This constructor leaves OldFormats null; CreateCopy fills it in through the initializer.
        /// </summary>
        public MWParaFormatUndoAction(int startIdx, int nParas, ParaFormatting format)
        {
            _startIdx = startIdx;
            _nParas = nParas;
            _newFormat = new ParaFormatting(format);
        }
        public override void Undo(MessageWindow mw)
        {
            Paragraph pFirst = mw.TextContent.NthParagraph(_startIdx);
            Paragraph pLast = mw.TextContent.NthParagraph(_startIdx + _nParas - 1);
            // Only the first and last paragraphs are checked, and if either is missing the undo
            // does nothing.
            if (pFirst != null && pLast != null)
            {
                // Each paragraph gets back its own saved formatting, in the same order as
                // captured.
                mw.SetParagraphFormatRange(_startIdx, _nParas, OldFormats);
            }
        }
        public override void Redo(MessageWindow mw)
        {
            Paragraph pFirst = mw.TextContent.NthParagraph(_startIdx);
            Paragraph pLast = mw.TextContent.NthParagraph(_startIdx + _nParas - 1);
            if (pFirst != null && pLast != null)
            {
                // The whole range is selected from the start of the first paragraph to the end of
                // the last, and the single new format is applied to it.
                mw.Select(pFirst.StartPositionOf(), pLast.EndPositionOf());
                mw.SetParagraphFormat(_newFormat);
            }
        }
        public override MWUndoAction CreateCopy()
        {
            return new MWParaFormatUndoAction(_startIdx, _nParas, _newFormat)
            {
                OldFormats = CopyFormats(OldFormats)
            };
        }
        /// <summary>
        /// This has no access modifier, so it is private; CreateCopy can still set it because the
        /// copy is of the same class.
        /// </summary>
        List<ParaFormatting> OldFormats { get; set; }
        /// <summary>
        /// The parameter shadows the property of the same name, and each entry is copied with the
        /// ParaFormatting copy constructor.
        /// </summary>
        private List<ParaFormatting> CopyFormats(List<ParaFormatting> OldFormats)
        {
            List<ParaFormatting> retVal = new List<ParaFormatting>();
            foreach (ParaFormatting pf in OldFormats)
            {
                retVal.Add(new ParaFormatting(pf));
            }
            return retVal;
        }
        private int _startIdx;
        private int _nParas;
        private ParaFormatting _newFormat;
    }
    /// <summary>
    /// Undo action for a change horizontal justification
    /// </summary>
    public class MWHorzJustUndoAction : MWUndoAction
    {
        public MWHorzJustUndoAction(TextPosition p1, TextPosition p2, PelteMex.Core.HorizontalJust hJust)
        {
            // The same ordering and inclusive count are used as in the paragraph-format action.
            if (p1 <= p2)
            {
                _startIdx = p1.ParaIdx;
                _nParas = p2.ParaIdx + 1 - _startIdx;
            }
            else
            {
                _startIdx = p2.ParaIdx;
                _nParas = p1.ParaIdx + 1 - _startIdx;
            }
            _newJust = hJust;
            _oldJusts = new List<PelteMex.Core.HorizontalJust>(_nParas);
            for (int i = 0; i < _nParas; ++i)
            {
                Paragraph p = p1.Content.NthParagraph(i + _startIdx);
                _oldJusts.Add(p.Formatting.HorzJust);
            }
        }
        /// <summary>
        /// This constructor starts with an empty list, which CreateCopy fills through OldJusts.
        /// </summary>
        public MWHorzJustUndoAction(int startIdx, int nParas, PelteMex.Core.HorizontalJust hJust)
        {
            _startIdx = startIdx;
            _nParas = nParas;
            _newJust = hJust;
            _oldJusts = new List<PelteMex.Core.HorizontalJust>();
        }
        public override void Undo(MessageWindow mw)
        {
            // Each paragraph is selected on its own and given its saved value, since the values
            // can differ; a missing paragraph is skipped while the others are still restored.
            for (int i = 0; i < _nParas; ++i)
            {
                Paragraph pi = mw.TextContent.NthParagraph(_startIdx + i);
                if (pi != null)
                {
                    mw.Select(pi.StartPositionOf(), pi.EndPositionOf());
                    mw.DoSetHorzJust(_oldJusts[i]);
                }
            }
        }
        public override void Redo(MessageWindow mw)
        {
            // Redo applies the one new value to the whole range in a single selection, and only if
            // both end paragraphs exist.
            Paragraph pFirst = mw.TextContent.NthParagraph(_startIdx);
            Paragraph pLast = mw.TextContent.NthParagraph(_startIdx + _nParas - 1);
            if (pFirst != null && pLast != null)
            {
                mw.Select(pFirst.StartPositionOf(), pLast.EndPositionOf());
                mw.DoSetHorzJust(_newJust);
            }
        }
        public List<PelteMex.Core.HorizontalJust> OldJusts { get { return _oldJusts; } }
        public override MWUndoAction CreateCopy()
        {
            MWHorzJustUndoAction copyOf = new MWHorzJustUndoAction(_startIdx, _nParas, _newJust);
            // Saved values are copied entry by entry into the new action's list.
            foreach (PelteMex.Core.HorizontalJust hJust in _oldJusts)
            {
                copyOf.OldJusts.Add(hJust);
            }
            return copyOf;
        }
        private int _startIdx;
        private int _nParas;
        private PelteMex.Core.HorizontalJust _newJust;
        private List<PelteMex.Core.HorizontalJust> _oldJusts;
    }
    /// <summary>
    /// Undo action for a change vertical justification
    /// </summary>
    public class MWVertJustUndoAction : MWUndoAction
    {
        public MWVertJustUndoAction(PelteMex.Core.VerticalJust vOldJust, PelteMex.Core.VerticalJust vNewJust)
        {
            // No range is kept because vertical justification is set for the window as a whole
            // through DoSetVertJust.
            _oldJust = vOldJust;
            _newJust = vNewJust;
        }
        public override void Undo(MessageWindow mw)
        {
            mw.DoSetVertJust(_oldJust);
        }
        public override void Redo(MessageWindow mw)
        {
            mw.DoSetVertJust(_newJust);
        }
        public override MWUndoAction CreateCopy()
        {
            return new MWVertJustUndoAction(_oldJust, _newJust);
        }
        private PelteMex.Core.VerticalJust _oldJust;
        private PelteMex.Core.VerticalJust _newJust;
    }
    /// <summary>
    /// Undo action for a new paragraph
    /// </summary>
    public class MWNewParaUndoAction : MWUndoAction
    {
        public MWNewParaUndoAction(TextPosition pos)
        {
            _pos = new MWUndoPosition(pos);
        }
        public MWNewParaUndoAction(MWUndoPosition pos)
        {
            _pos = new MWUndoPosition(pos);
        }
        public override void Undo(MessageWindow mw)
        {
            // Undo uses the stored paragraph index directly, without resolving it against the
            // window, and does nothing if the position was never resolved.
            if (!_pos.IsResolved)
                return;
            mw.JoinParagraphs(_pos.ParaIdx);
        }
        public override void Redo(MessageWindow mw)
        {
            // An unresolvable position skips the redo instead of splitting at the caret.
            TextPosition pos = _pos.TextPositionOf(mw);
            if (pos == null)
                return;
            mw.MoveTo(pos);
            mw.NewParagraph();
        }
        public override MWUndoAction CreateCopy()
        {
            return new MWNewParaUndoAction(_pos);
        }
        private MWUndoPosition _pos;
    }
    #endregion

    /// <summary>
    /// This class models a text position within an editing paragraph
    /// </summary>
    public class MWUndoPosition
    {
        public MWUndoPosition(TextPosition pos)
        {
            // A null position or content leaves the position unresolved, with index and offset at
            // 0.
            if (pos == null || pos.Content == null)
                return;

            Paragraph para;
            // The offset is written even when no paragraph is found, but the position stays
            // unresolved then.
            pos.Content.PositionToParaOffset(pos, out para, out _offset);
            if (para == null)
                return;

            // The index is taken from the position's own ParaIdx; only a resolved position can be
            // turned back into a TextPosition.
            _paraIdx = pos.ParaIdx;
            _resolved = true;
        }
        /// <summary>
        /// This copies index, offset and resolved state as they are; pos must not be null.
        /// </summary>
        public MWUndoPosition(MWUndoPosition pos)
        {
            _paraIdx = pos.ParaIdx;
            _offset = pos.Offset;
            _resolved = pos.IsResolved;
        }
        public TextPosition TextPositionOf(MessageWindow mw)
        {
            // Null is returned when the position was never resolved or its paragraph index no
            // longer exists, and callers check for null or pass it on.
            if (!_resolved) return null;

            Paragraph p = mw.TextContent.NthParagraph(_paraIdx);
            if (p == null)
                return null;
            // The offset is converted against the paragraph as it is now, so the result follows
            // any later edits to that paragraph.
            return TextContent.ParaOffsetToPosition(p, _offset);
        }
        public int ParaIdx { get { return _paraIdx; } }
        public int Offset { get { return _offset; } }
        public bool IsResolved { get { return _resolved; } }
        private int _paraIdx;
        private int _offset;
        private bool _resolved;
    }

    /// <summary>
    /// This exception defines the three usual constructors and adds no members.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException()
        {
        }

        public NotFoundException(string message)
            : base(message)
        {
        }

        public NotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// These properties are get-only and set once in the constructor.
    /// </summary>
    public class NewPageProps
    {
        public NewPageProps(ProjectSys.MpsProject project, DataManager.DataRecord afterRecord, string name, System.Drawing.Size size)
        {
            Project = project;
            AfterRecord = afterRecord;
            Name = name;
            Size = size;
        }

        public ProjectSys.MpsProject Project { get; }

        public DataManager.DataRecord AfterRecord { get; }

        public string Name { get; }

        public System.Drawing.Size Size { get; }
    }
}
