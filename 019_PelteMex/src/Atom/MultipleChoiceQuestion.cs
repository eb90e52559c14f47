/*
 * Models a multiple choice question as a composite object: a question Label child plus
 * MultipleChoiceAnswer children. SetChildren keeps the `_question` and `_answers` fields in step
 * with the Children list. It works in two directions: GetAnswers reads the answers from the
 * children, and AddAnswers pushes `_answers` back in as the children. Most property setters change
 * state and then call PendLayout. The OnUpdateLayout override runs LayoutQuestion, which splits
 * the client area between question and answers, honouring a draggable Divider, and places each
 * visible answer through SetAnswersRects. NumVisible and RandomOrder decide which incorrect
 * answers SetVisibility hides. SetAnswerStyle picks radio buttons or check boxes from the number
 * of correct answers. Load reads settings from XML child elements, then rebuilds the children,
 * converting any Checkbox children into answers.
 */
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
    /// <summary>
    /// Class that represents multiple choice question.
    /// </summary>
    public class MultipleChoiceQuestion : AtomOpen
    {
        #region Nested types

        /// <summary>
        /// Direction of SetChildren: GetAnswers rebuilds `_answers` from the current children,
        /// while AddAnswers treats `_answers` as the source and re-adds them as children.
        /// </summary>
        private enum SetChildrenOp
        {
            /// <summary>
            /// Clears `_answers` and refills it from the MultipleChoiceAnswer children found.
            /// </summary>
            GetAnswers,
            /// <summary>
            /// Ignores existing answer children; they are removed and the contents of `_answers`
            /// are added in their place.
            /// </summary>
            AddAnswers
        }

        #endregion

        #region Fields

        /// <summary>
        /// XML node name of the object.
        /// </summary>
        public static string XmlNode_Object = "MultipleChoiceQuestion";

        /// <summary>
        /// Question label; stays null until text or markup is set, the four-argument constructor
        /// runs, or SetChildren finds a Label child. LayoutQuestion does nothing while it is null.
        /// </summary>
        private Label _question;
        /// <summary>
        /// Answers in their current order; Randomize in OnActivate can reorder it, and
        /// SetChildren(GetAnswers) clears and refills it from the children.
        /// </summary>
        private MultipleChoiceAnswerCollection _answers;

        private MultipleChoiceLayout _layout;
        private Orientation _orientation;
        private bool _randomizePositions;
        /// <summary>
        /// Number of answers to show; -1 means not yet resolved, and SetChildren turns -1 into the
        /// current answer count.
        /// </summary>
        private int _numVisible;
        /// <summary>
        /// Copied into every visible answer's CheckSize before its extent is measured in
        /// GetMaxAnswerExtent.
        /// </summary>
        private int _answerImageSize;

        /// <summary>
        /// Reentrancy guard for SetChildren, which adds and removes children while it runs; it is
        /// cleared before SetChildren calls itself again after converting check boxes.
        /// </summary>
        private bool _inSetChildren;
        /// <summary>
        /// True from an EditInPlace hit on the divider until mouse up or edit finish; while true,
        /// mouse moves drag the divider instead of reaching the base class.
        /// </summary>
        private bool _dividerPressed;
        /// <summary>
        /// Set together with `_dividerPressed` but cleared only when editing finishes, so after the
        /// mouse is released ClientCursor stops showing the split cursor on mere hover.
        /// </summary>
        private bool _editStarted;

        /// <summary>
        /// Initial divider thickness; LayoutQuestion may still lower Divider.Thickness to
        /// QuestionAnswerSpacing - 2.
        /// </summary>
        private int DividerThickness = 2;

        /// <summary>
        /// Names of the child elements holding this object's settings, matched case-insensitively
        /// in Load and written as value elements by Save; correctIdx is read only, into
        /// `_oldCorrectIdxString`.
        /// </summary>
        private const string XmlNode_Randomize = "randomize";
        private const string XmlNode_CorrectIdx = "correctIdx";
        private const string XmlNode_NumVisible = "numVisible";
        private const string XmlNode_AnswerImageSize = "answerImageSize";
        private const string XmlNode_Selectable = "selectable";

        /// <summary>
        /// Used exactly like the constant element names above, in both Load and Save.
        /// </summary>
        private string XmlNode_Layout = "layout";
        private string XmlNode_Orientation = "orientation";

        /// <summary>
        /// Results of the last LayoutQuestion in client coordinates with origin (0, 0); InitDivider
        /// uses them to place a divider that has no position yet.
        /// </summary>
        private Rectangle _answersRect;
        private Rectangle _questionRect;

        #endregion

        #region Properties

        /// <summary>
        /// XML version.
        /// </summary>
        private string XmlVersion = "1.0";
        /// <summary>
        /// Comma-separated answer indices from the correctIdx element; SetChildren consults it
        /// through IsCorrect(int, string) when converting Checkbox children into answers.
        /// </summary>
        private string _oldCorrectIdxString = "";
        /// <summary>
        /// Upper bound in pixels for QuestionAnswerSpacing, whatever the font height.
        /// </summary>
        private int _maxSpacing = 20;

        /// <summary>
        /// Show the divider.
        /// </summary>
        public bool DrawDivider
        {
            // Follows Selected in design mode and is copied by CopyOrClone; nothing else in this
            // class sets it.
            get;
            private set;
        }

        /// <summary>
        /// Text that is shown as question.
        /// </summary>
        public String QuestionText
        {
            get
            {
                // Plain text of the label, or an empty string when no label exists yet.
                return _question == null ? "" : _question.Text;
            }

            set
            {
                // The first assignment creates the label; SetChildren(GetAnswers) then finds it
                // missing from the children, adds it, and rebuilds `_answers` from the existing
                // answer children.
                if (_question == null)
                {
                    _question = new Label(_mainWindow, value, GetTextFormattingStyle(), HorizontalJust.Left,
                        VerticalJust.Center);
                    SetChildren(SetChildrenOp.GetAnswers);
                }
                else
                {
                    _question.Text = value;
                    // Each answer's live image is reset so the change takes effect on the next
                    // draw.
                    ResetLiveImages();
                }
                PendLayout();
            }
        }

        /// <summary>
        /// Get/Set the question text as markup from the corresponding label object.
        /// </summary>
        public string QuestionMarkup
        {
            get
            {
                // Returns the label text as document markup with all three include flags on; an
                // empty string when there is no label.
                return (_question == null) ? "" : _question.GetText(GetTextType.DocumentMarkup, true, true, true);
            }
            set
            {
                if (_question == null)
                {
                    // The label is created empty and given the markup before SetChildren attaches
                    // it as a child.
                    _question = new Label(_mainWindow, "", GetTextFormattingStyle(), HorizontalJust.Left, VerticalJust.Center);
                    _question.SetMarkupText(value);
                    SetChildren(SetChildrenOp.GetAnswers);
                }
                else
                {
                    _question.SetMarkupText(value);
                    ResetLiveImages();
                }
                PendLayout();
            }
        }

        /// <summary>
        /// Layout of the question and answers. That determines how the question is positioned in respect to answers.
        /// </summary>
        public MultipleChoiceLayout Layout
        {
            get { return _layout; }

            set
            {
                // Only a real change moves the divider and re-lays out; assigning the current
                // layout is a no-op.
                if (_layout != value)
                {
                    // The old layout is kept so InitDivider can map the divider position from the
                    // old arrangement to the new one.
                    MultipleChoiceLayout oldLayout = _layout;
                    _layout = value;

                    InitDivider(oldLayout);

                    ResetLiveImages();

                    PendLayout();
                }
            }
        }

        /// <summary>
        /// Direction (orientation) the answers are drawn in respect to question.
        /// </summary>
        public Orientation AnswerOrientation
        {
            get { return _orientation; }

            set
            {
                // Only a change resets images and pends layout; the orientation decides whether
                // SetAnswersRects lines answers up in a row or a column.
                if (_orientation != value)
                {
                    _orientation = value;
                    ResetLiveImages();
                    PendLayout();
                }
            }
        }

        /// <summary>
        /// Divider.
        /// </summary>
        public Divider Divider { get; private set; }

        /// <summary>
        /// Answer that the subject selected.
        /// NOTE: selected answer may not be correct.
        /// </summary>
        public MultipleChoiceAnswer SelectedAnswer
        {
            get;
            set;
        }

        /// <summary>
        /// All answers.
        /// </summary>
        public MultipleChoiceAnswerCollection Answers
        {
            // With RandomOrder on, callers get the collection's ZOrderedAnswers view instead of
            // `_answers` itself.
            get { return _randomizePositions ? _answers.ZOrderedAnswers : _answers; }

            set
            {
                // The new answers are copied into the existing collection instance, so `_answers`
                // keeps its identity.
                _answers.Copy(value);

                // The comparison runs after the copy. When equal, -1 is stored and SetChildren
                // (via OnAnswersChanged) turns it back into the count. Otherwise SetVisibility
                // clamps it, e.g. 5 visible with 3 new answers becomes 3.
                if (_numVisible == _answers.Count)
                {
                    _numVisible = -1;
                }
                else
                {
                    SetVisibility();
                }

                OnAnswersChanged();
            }
        }

        /// <summary>
        /// Collection that contains visible answers only.
        /// </summary>
        public MultipleChoiceAnswerCollection VisibleAnswers
        {
            get
            {
                // When every answer is visible, the live `_answers` collection itself is returned,
                // not a copy.
                if (_numVisible == _answers.Count)
                {
                    return _answers;
                }
                else
                {
                    // Otherwise a new collection is built holding the answers not flagged Hidden,
                    // in `_answers` order.
                    var ret = new MultipleChoiceAnswerCollection(this);

                    foreach (MultipleChoiceAnswer ans in _answers)
                    {
                        if (!ans.Hidden)
                        {
                            ret.Add(ans);
                        }
                    }

                    return ret;
                }
            }
        }

        /// <summary>
        /// Collection that contains correct answers only.
        /// </summary>
        public MultipleChoiceAnswerCollection CorrectAnswers
        {
            get
            {
                // Built fresh on every call from the Correct flags, in `_answers` order, so hidden
                // answers are included too.
                var ret = new MultipleChoiceAnswerCollection(this);

                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    if (ans.Correct)
                    {
                        ret.Add(ans);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Collection that contains incorrect answers only.
        /// </summary>
        public MultipleChoiceAnswerCollection IncorrectAnswers
        {
            get
            {
                // Also built fresh per call; SetVisibility hides answers from the end of this
                // list.
                var ret = new MultipleChoiceAnswerCollection(this);

                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    if (!ans.Correct)
                    {
                        ret.Add(ans);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// How many answers should be visible simultaneously. 
        /// If the value is less than number of all answers, some subset of incorrect answers will be hidden.
        /// </summary>
        public int NumVisible
        {
            get { return _numVisible; }

            set
            {
                // SetVisibility may clamp the stored value, so the getter can return something
                // other than what was set. For example, 10 with 4 answers reads back as 4, and 1
                // with 2 correct answers reads back as 2.
                if (_numVisible != value)
                {
                    _numVisible = value;

                    SetVisibility();

                    PendLayout();
                }
            }
        }

        /// <summary>
        /// Size of the check/radio button image within the answers.
        /// </summary>
        public int AnswerImageSize
        {
            get { return _answerImageSize; }

            set
            {
                // Only a change pends layout; the size reaches the answers during the next
                // GetMaxAnswerExtent.
                if (_answerImageSize != value)
                {
                    _answerImageSize = value;
                    PendLayout();
                }
            }
        }

        /// <summary>
        /// Gets or sets if the answers should be posted in random order.
        /// </summary>
        public bool RandomOrder
        {
            get { return _randomizePositions; }

            set
            {
                // Assigned without a change check, so every assignment re-runs visibility and
                // layout.
                _randomizePositions = value;

                // some incorrect answers can now be shown or not shown 
                if (_numVisible < _answers.Count)
                {
                    // Only when fewer answers are shown than exist, since which incorrect answers
                    // are hidden depends on the current order.
                    SetVisibility();
                }

                PendLayout();
            }
        }

        /// <summary>
        /// The horizontal justification of the question label.
        /// </summary>
        public HorizontalJust HorzJust
        {
            // Returns the enum's zero value when there is no label; the setter is ignored until a
            // label exists. SetAnswersRects also uses this value to justify the answer group.
            get { return (_question == null) ? 0 : _question.HorzJust; }

            set
            {
                if (_question != null)
                {
                    _question.HorzJust = value;
                    PendLayout();
                }
            }
        }

        /// <summary>
        /// The vertical justification of the question label.
        /// </summary>
        public VerticalJust VertJust
        {
            // Same behaviour as HorzJust, for the vertical direction; SetAnswersRects also
            // justifies the answer group with it.
            get { return (_question == null) ? 0 : _question.VertJust; }

            set
            {
                if (_question != null)
                {
                    _question.VertJust = value;
                    PendLayout();
                }
            }
        }

        /// <summary>
        /// The layout if answer label and image.
        /// </summary>
        public SmartSymLayout AnswerLayout
        {
            get
            {
                // The first answer stands for all of them; with no answers the getter reports
                // LabelRightSymbolLeft.
                return (_answers.Count > 0 && _answers[0] != null) ?
                _answers[0].SymbolLayout :
                SmartSymLayout.LabelRightSymbolLeft;
            }

            set
            {
                // Null entries are skipped; each remaining answer gets the layout plus a matching
                // justification.
                foreach (MultipleChoiceAnswer answer in _answers)
                {
                    if (answer == null)
                    {
                        continue;
                    }

                    answer.SymbolLayout = value;
                    // Only these four layouts change justification: the center layouts change the
                    // vertical one, the left/right layouts the horizontal one, and any other
                    // layout leaves both as they were.
                    switch (value)
                    {
                        case SmartSymLayout.BottomCenter:
                            answer.VertJust = PelteMex.Core.VerticalJust.Bottom;
                            break;
                        case SmartSymLayout.TopCenter:
                            answer.VertJust = PelteMex.Core.VerticalJust.Top;
                            break;
                        case SmartSymLayout.LabelLeftSymbolRight:
                            answer.HorzJust = PelteMex.Core.HorizontalJust.Right;
                            break;
                        case SmartSymLayout.LabelRightSymbolLeft:
                            answer.HorzJust = PelteMex.Core.HorizontalJust.Left;
                            break;
                    }
                }
                PendLayout();
            }
        }

        /// <summary>
        /// Question font descriptor.
        /// </summary>
        public override FontDescr Font
        {
            // Without a label the font comes from the text formatting style. The setter applies to
            // the label and every answer, then only invalidates, with no re-layout.
            get { return _question == null ? GetTextFormattingStyle().FontDescr : _question.Font; }

            set
            {
                if (_question != null)
                {
                    _question.Font = value;
                }

                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.Font = value;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Color of the question text.
        /// </summary>
        public override Color TextColor
        {
            // Same pattern as Font: the label's colour or the style colour on read, and the label
            // plus every answer on write.
            get { return _question == null ? GetTextFormattingStyle().TheColor : _question.TextColor; }

            set
            {
                if (_question != null)
                {
                    _question.TextColor = value;
                }

                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.TextColor = value;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the texts background color.
        /// </summary>
        public override Color TextBackgroundColor
        {
            // Background colour follows the same label-then-answers pattern as TextColor.
            get { return _question == null ? GetTextFormattingStyle().BackgroundColor : _question.TextBackgroundColor; }

            set
            {
                if (_question != null)
                {
                    _question.TextBackgroundColor = value;
                }

                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.TextBackgroundColor = value;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Question shape.
        /// </summary>
        public ThemeEnumRef<ShapeType> Shape
        {
            get
            {
                // The first answer stands for the group, and a default reference is returned when
                // there are no answers; the setter applies to every answer and re-lays out,
                // because the shape can change answer extents.
                return _answers.Count > 0 ? _answers[0].Shape : new ThemeEnumRef<ShapeType>();
            }

            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.Shape = value;
                }

                PendLayout();
            }
        }

        /// <summary>
        /// Answer background color.
        /// </summary>
        public ThemeColorRef BgColor
        {
            get
            {
                // Colour-only setters like this one update each answer but neither invalidate nor
                // re-lay out.
                return _answers.Count > 0 ? _answers[0].BgColor : new ThemeColorRef();
            }

            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.BgColor = value;
                }
            }
        }

        /// <summary>
        /// Answer color gradient.
        /// </summary>
        public ThemeEnumRef<ThemeGradient> BgGradient
        {
            get
            {
                return _answers.Count > 0 ? _answers[0].BgGradient : new ThemeEnumRef<ThemeGradient>();
            }

            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.BgGradient = value;
                }
            }
        }

        /// <summary>
        /// Answer color for gradient.
        /// </summary>
        public ThemeColorRef BgGradientColor
        {
            get
            {
                return _answers.Count > 0 ? _answers[0].BgGradientColor : new ThemeColorRef();
            }

            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.BgGradientColor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the border color.
        /// </summary>
        public ThemeColorRef BorderColor
        {
            get
            {
                return _answers.Count > 0 ? _answers[0].BorderColor : new ThemeColorRef();
            }

            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.BorderColor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the border width.
        /// </summary>
        public ThemeIntRef BorderWidth
        {
            get
            {
                // Unlike the colour setters, border width changes answer extents, so the setter
                // pends layout.
                return _answers.Count > 0 ? _answers[0].BorderWidth : new ThemeIntRef();
            }

            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.BorderWidth = value;
                }
                PendLayout();
            }
        }

        /// <summary>
        /// Gets or sets the border style.
        /// </summary>
        public ThemeEnumRef<ThemeLineStyle> BorderStyle
        {
            get
            {
                return _answers.Count > 0 ? _answers[0].BorderStyle : new ThemeEnumRef<ThemeLineStyle>();
            }

            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.BorderStyle = value;
                }
            }
        }

        /// <summary>
        /// Flag that indicates if the object is selectable.
        /// </summary>
        public override bool Selectable
        {
            set
            {
                // The capability is pushed to every child present at this moment; children added
                // later are not touched here.
                if (value)
                {
                    AddCapabilities(Capability.Selectable);
                    foreach (var child in Children)
                    {
                        child.AddCapabilities(Capability.Selectable);
                    }
                }
                else
                {
                    RemoveCapabilities(Capability.Selectable);
                    foreach (var child in Children)
                    {
                        child.RemoveCapabilities(Capability.Selectable);
                    }

                    // Only disabling sends NotifyScanChange.
                    NotifyScanChange();
                }
            }

            get { return HasCapability(Capability.Selectable); }
        }

        /// <summary>
        /// XML name for AtomProp.
        /// </summary>
        public override string XmlNode_ObjectProp
        {
            get { return XmlNode_Object; }
        }

        /// <summary>
        /// Name of the object type.
        /// </summary>
        public override string FriendlyObjectName
        {
            get { return "Multiple Choice Question"; }
        }

        /// <summary>
        /// Get the script event types.
        /// </summary>
        public override ScriptEventType SupportedEventTypes
        {
            // Adds the Selected event to whatever the base supports; DefaultEventType below also
            // reports Selected.
            get { return base.SupportedEventTypes | ScriptEventType.Selected; }
        }

        /// <summary>
        /// Get the default event types.
        /// </summary>
        public override ScriptEventType DefaultEventType
        {
            get { return ScriptEventType.Selected; }
        }

        /// <summary>
        /// Style that is used to display and edit object text.
        /// This style is not used directly.
        /// But it is used to compose TextFormattingStyle to store render options and editing capabilities.
        /// </summary>
        public override FontDescr PropertyFont
        {
            // The Property* members forward to this class's own properties, so they share their
            // null-label and empty-answers behaviour.
            get { return Font; }
            set { Font = value; }
        }

        /// <summary>
        /// Returns this question's text.
        /// Parameters are ignored.
        /// </summary>
        /// <returns>Question text.</returns>
        public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
        {
            // Always returns plain question text, even when the requested type asks for markup.
            return QuestionText;
        }

        /// <summary>
        /// Sets this question's text.
        /// Last two arguments are ignored.
        /// </summary>
        /// <param name="text">Question text.</param>
        /// <param name="isUserText">Ignored.</param>
        /// <param name="symbolateType">Ignored.</param>
        public override void SetText(string text, bool isUserText, SymbolateType symbolateType)
        {
            // Goes through QuestionText, so a label is created and attached if none exists.
            QuestionText = text;
        }

        /// <summary>
        /// Color of the text.
        /// </summary>
        public override Color PropertyTextColor
        {
            get { return TextColor; }
            set { TextColor = value; }
        }

        /// <summary>
        /// Color of the text background.
        /// </summary>
        public override Color PropertyTextBackgroundColor
        {
            get { return TextBackgroundColor; }
            set { TextBackgroundColor = value; }
        }

        /// <summary>
        /// Shape that defines object outline and inner draw region.
        /// </summary>
        public override ThemeEnumRef<ShapeType> PropertyShape
        {
            get { return Shape; }
            set { Shape = value; }
        }

        /// <summary>
        /// Horizontal justification of the object.
        /// </summary>
        public override HorizontalJust PropertyHorzJust
        {
            get { return HorzJust; }
            set { HorzJust = value; }
        }

        /// <summary>
        /// Vertial justification of the object.
        /// </summary>
        public override VerticalJust PropertyVertJust
        {
            get { return VertJust; }
            set { VertJust = value; }
        }

        /// <summary>
        /// Selection state. In design mode the divider is drawn while the object is selected.
        /// </summary>
        public override bool Selected
        {
            get { return base.Selected; }

            set
            {
                // The base state is always set; in design mode DrawDivider mirrors it, and in
                // other modes it keeps its last value.
                base.Selected = value;
                if (Mode == ApplicationMode.Design)
                {
                    DrawDivider = value;
                }
            }
        }

        #endregion

        #region Constructors

        public MultipleChoiceQuestion(MainWindow main)
            : base(main)
        {
            // AcceptChildren is removed, and this class adds its own label and answers itself
            // through AddChild.
            AddCapabilities(Capability.Selectable | Capability.EditInPlace | Capability.Sizable);
            RemoveCapabilities(Capability.AcceptChildren);

            SelectedAnswer = null;
            _question = null;

            _answers = new MultipleChoiceAnswerCollection(this);
            // Defaults for a new object; Load falls back to other values when the stored text does
            // not parse.
            _layout = MultipleChoiceLayout.QuestionAboveAnswers;
            _orientation = Orientation.Horizontal;
            // Unresolved until SetChildren sets it to the answer count.
            _numVisible = -1;

            DrawDivider = false;
            // LayoutQuestion calls InitDivider while Divider.Location is negative, which places
            // the divider from the first layout.
            this.Divider = new Divider(this);
            this.Divider.Thickness = DividerThickness;
        }

        /// <summary>
        /// bDisplay is ignored; this is the same as the one-argument constructor.
        /// </summary>
        public MultipleChoiceQuestion(MainWindow main, bool bDisplay)
            : this(main)
        {

        }

        public MultipleChoiceQuestion(MainWindow main, XPathNavigator node)
            : this(main, node, false)
        {
        }

        public MultipleChoiceQuestion(MainWindow main, XPathNavigator node, bool bDisplay)
            : this(main)
        {
            // Loads after the base constructor has set defaults, so elements missing from the XML
            // keep those defaults.
            Load(node, bDisplay);
        }

        public MultipleChoiceQuestion(MainWindow main, string question, string[] answers, int correctIdx)
            : this(main)
        {
            // The label is created directly; OnAnswersChanged below attaches it and the answers as
            // children.
            _question = new Label(main, question, GetTextFormattingStyle(), HorizontalJust.Left, VerticalJust.Center);

            if (answers != null)
            {
                for (int i = 0; i < answers.Length; i++)
                {
                    _answers.Add(answers[i]);
                }

                // correctIdx must be a valid index into the given answers; without answers no
                // correct one is set.
                SetCorrect(correctIdx);
            }

            OnAnswersChanged();
        }

        #endregion

        /// <summary>
        /// Is the question correct?
        /// Question is correct if subject made correct selection (correct).
        /// </summary>
        public bool IsCorrect()
        {
            // Fails as soon as any incorrect answer is checked, and succeeds only if at least one
            // correct answer is checked. With correct {A, B}: checked {A} gives true, checked {A,
            // C} gives false, nothing checked gives false.
            bool correctFound = false;

            foreach (MultipleChoiceAnswer answer in _answers)
            {
                if (answer.Correct)
                {
                    correctFound = correctFound || answer.Checked;
                }
                else
                {
                    if (answer.Checked)
                    {
                        return false;
                    }
                }
            }

            return correctFound;
        }

        /// <summary>
        /// Is question completely correct?
        /// This means that answer is correct and all correct answers are checked.
        /// </summary>
        public bool IsCompletelyCorrect()
        {
            // Stricter than IsCorrect: every correct answer must also be checked. With correct {A,
            // B}, checked {A} gives false and checked {A, B} gives true.
            if (!IsCorrect())
            {
                return false;
            }

            bool ret = true;

            foreach (MultipleChoiceAnswer answer in CorrectAnswers)
            {
                ret = ret && answer.Checked;
            }

            return ret;
        }

        /// <summary>
        /// Add an answer.
        /// </summary>
        /// <param name="answerText">Answer text.</param>
        /// <param name="correct">Answer is correct.</param>
        public int AddAnswer(string answerText, bool correct)
        {
            // The new answer is created without a frame, and its index is taken before
            // OnAnswersChanged. That call syncs children from `_answers` without reordering it.
            MultipleChoiceAnswer ans = _answers.Add(answerText, correct);
            ans.ShowFrame = false;

            int ret = _answers.IndexOf(ans);
            OnAnswersChanged();

            return ret;
        }

        /// <summary>
        /// Set up correct answer.
        /// Call this once you add all answers to ensure that all answers are RadioButtons.
        /// If you set several correct answers, the answer will have CheckBoxes.
        /// </summary>
        /// <param name="idx">Index</param>
        public void SetCorrect(int idx)
        {
            // Marks one more answer correct without clearing the others.
            SetCorrect(idx, true);
        }

        /// <summary>
        /// Set up correct answer.
        /// Call this once you add all answers to ensure that all answers are RadioButtons.
        /// If you set several correct answers, the answer will have CheckBoxes.
        /// </summary>
        /// <param name="idx">Index</param>
        public void SetCorrect(int idx, bool value)
        {
            // The index must be valid for `_answers`. Other answers keep their flags, so marking
            // index 2 when index 0 is already correct gives two correct answers, and
            // SetAnswerStyle switches everything to check boxes.
            _answers[idx].Correct = value;
            SetAnswerStyle();
            PendLayout();
        }

        /// <summary>
        /// Remove an answer.
        /// </summary>
        /// <param name="idx">Index of the answer.</param>
        public void RemoveAnswer(int idx)
        {
            // Removes by index, then re-syncs the children so the removed answer also leaves the
            // child list.
            _answers.Remove(_answers[idx]);

            OnAnswersChanged();
        }

        /// <summary>
        /// Loads an object from the node.
        /// </summary>
        /// <param name="node">XML node</param>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            // Each child element carries its value in the value attribute, and unknown names are
            // skipped. Fields are assigned directly, so no setter side effects such as InitDivider
            // or PendLayout run during the loop.
            var iter = node.SelectChildren(XPathNodeType.Element);

            while (iter.MoveNext())
            {
                var childNode = iter.Current;
                string name = childNode.Name;
                string value = childNode.GetAttribute(XmlAttr_Value, String.Empty);
                if (name.Equals(XmlNode_CorrectIdx, StringComparison.OrdinalIgnoreCase))
                {
                    _oldCorrectIdxString = value;
                    continue;
                }

                if (name.Equals(XmlNode_Randomize, StringComparison.OrdinalIgnoreCase))
                {
                    _randomizePositions = XmlConvert.ToBoolean(value);
                    continue;
                }

                if (name.Equals(XmlNode_Layout, StringComparison.OrdinalIgnoreCase))
                {
                    // An unparsable layout falls back to QuestionLeftOfAnswers, and an unparsable
                    // orientation to Vertical, unlike the constructor defaults.
                    _layout = (MultipleChoiceLayout)TextConverter.Enum(typeof(MultipleChoiceLayout), value,
                        MultipleChoiceLayout.QuestionLeftOfAnswers);
                    continue;
                }

                if (name.Equals(XmlNode_Orientation, StringComparison.OrdinalIgnoreCase))
                {
                    _orientation = (Orientation)TextConverter.Enum(typeof(Orientation), value, Orientation.Vertical);
                    continue;
                }

                if (name.Equals(XmlNode_NumVisible, StringComparison.OrdinalIgnoreCase))
                {
                    // Unparsable counts fall back to 0; SetChildren later only resolves -1, so a
                    // stored 0 is kept.
                    _numVisible = TextConverter.Int(value, 0);
                    continue;
                }

                if (name.Equals(XmlNode_AnswerImageSize, StringComparison.OrdinalIgnoreCase))
                {
                    _answerImageSize = TextConverter.Int(value, 0);
                    continue;
                }

                if (name.Equals(Divider.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
                {
                    // Divider settings are loaded into the existing Divider created by the
                    // constructor.
                    this.Divider.Load(childNode);
                    continue;
                }

                if (name.Equals(XmlNode_Selectable, StringComparison.OrdinalIgnoreCase))
                {
                    // Set through the property, so the capability is also pushed to the children
                    // present at this point.
                    Selectable = XmlConvert.ToBoolean(value);
                    continue;
                }

                if (name.Equals(base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                {
                    // Base properties are loaded from their own nested element, wherever it
                    // appears among the others.
                    base.Load(childNode, bDisplay);
                    continue;
                }
            }

            // After all elements are read, the label and answers are rebound from the children and
            // any Checkbox children are converted using the stored correctIdx list.
            SetChildren(SetChildrenOp.GetAnswers);

            // Laid out immediately instead of pending, so the rectangles and an unset divider are
            // initialised right after loading.
            LayoutQuestion();

            return true;
        }

        /// <summary>
        /// Saves an object to the xml writer.
        /// </summary>
        /// <param name="writer">XmlWriter.</param>
        public override void Save(XmlWriter writer)
        {
            // Settings are written as child value elements in a fixed order; Load accepts them in
            // any order.
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", XmlVersion);

            writer.WriteAttributeString(XmlNode_Name, _name);

            Atom.WriteXmlValue(writer, XmlNode_Randomize, XmlConvert.ToString(_randomizePositions));
            Atom.WriteXmlValue(writer, XmlNode_Layout, _layout.ToString());
            Atom.WriteXmlValue(writer, XmlNode_Orientation, _orientation.ToString());
            Atom.WriteXmlValue(writer, XmlNode_NumVisible, _numVisible.ToString());
            Atom.WriteXmlValue(writer, XmlNode_AnswerImageSize, _answerImageSize.ToString());
            Atom.WriteXmlValue(writer, XmlNode_Selectable, XmlConvert.ToString(Selectable));

            // The divider and base properties are nested inside this element, matching the
            // branches in Load.
            Divider.Save(writer);

            base.Save(writer);

            writer.WriteEndElement();
        }

        protected override void OnUpdateLayout()
        {
            // Lays out the question and answers, then invalidates so the new rectangles are drawn.
            LayoutQuestion();
            Invalidate();
        }

        public override void OnTransformChanged(AtomTransformType type)
        {
            base.OnTransformChanged(type);

            // Only size changes re-lay out; moves alone do not, because the layout works in client
            // coordinates with origin (0, 0).
            if ((type & AtomTransformType.Size) != 0)
            {
                PendLayout();
            }
        }

        public override void OnActivate(bool bActivate)
        {
            if (bActivate)
            {
                // Outside design mode, with randomization on, answers are reshuffled on every
                // activation and laid out at once; design mode keeps the authored order.
                if ((Mode != ApplicationMode.Design) && _randomizePositions)
                {
                    _answers.Randomize();
                    LayoutQuestion();
                }
            }

            base.OnActivate(bActivate);
        }

        protected override void OnAddChild(Atom newChild)
        {
            // Every added child, label or answer, loses the Editable capability.
            newChild.RemoveCapabilities(Capability.Editable);
        }

        public override void AfterResize()
        {
            // The divider is clamped to the new client area before layout, because LayoutQuestion
            // sizes the question from the divider position.
            CheckDividerBounds();
            ResetLiveImages();
            LayoutQuestion();

            base.AfterResize();
        }

        public override Capability FilterChildCapsForScripting(Atom childAtom, Capability eCapabilities)
        {
            // Both arguments are ignored; every child gets all hit-test flags for scripting.
            return Capability.HitTestAllFlags;
        }

        public override Atom EditInPlace(EditInPlaceCmd eCmd, Point p)
        {
            // Finishing an edit re-lays out and clears both drag flags.
            if (eCmd == EditInPlaceCmd.Finish)
            {
                LayoutQuestion();
                _dividerPressed = false;
                _editStarted = false;
                return null;
            }

            // Only a press on the divider starts an edit, and this object is returned as the
            // edited atom; any other point returns null.
            if (Divider.Contains(p))
            {
                _editStarted = true;
                _dividerPressed = true;
                return this;
            }

            return null;
        }

        public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
        {
            if (bInDesignMode)
            {
                // The split cursor shows while dragging, or on hover over the divider when no edit
                // has started.
                if (_dividerPressed || (!_editStarted && this.Divider.Contains(p)))
                {
                    bInEditableArea = true;
                    // Above/below layouts use a horizontal divider dragged vertically, hence
                    // HSplit; left/right layouts use VSplit.
                    if ((_layout == MultipleChoiceLayout.QuestionAboveAnswers) || (_layout == MultipleChoiceLayout.QuestionBelowAnswers))
                    {
                        cursor = AtomCursors.HSplit;
                    }
                    else
                    {
                        cursor = AtomCursors.VSplit;
                    }
                }
                else
                {
                    bInEditableArea = false;
                }
            }
            else
            {
                // Outside design mode the base class decides the cursor.
                base.ClientCursor(p, bInDesignMode, ref cursor, ref bInEditableArea);
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_dividerPressed)
            {
                // With a horizontal divider the mouse Y becomes its location; otherwise the mouse
                // X does.
                if ((_layout == MultipleChoiceLayout.QuestionAboveAnswers) ||
                    (_layout == MultipleChoiceLayout.QuestionBelowAnswers)) // Horizontal split
                {
                    this.Divider.Location = e.Y;
                }
                else
                {
                    this.Divider.Location = e.X;
                }

                // The new position is clamped to the client area before layout is pended.
                CheckDividerBounds();

                PendLayout();
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            if (_dividerPressed)
            {
                // Ends the drag and refreshes answer images; `_editStarted` stays set until
                // EditInPlace Finish.
                _dividerPressed = false;
                ResetLiveImages();
            }
            else
            {
                base.OnMouseUp(e);
            }
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            MultipleChoiceQuestion multipleChoiceQuestion = sourceAtom as MultipleChoiceQuestion;
            // A source of another type is ignored entirely, base state included.
            if (multipleChoiceQuestion == null)
            {
                return;
            }

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            // Fields are copied directly, bypassing setters, so InitDivider does not move the
            // copied divider position.
            _layout = multipleChoiceQuestion._layout;
            _orientation = multipleChoiceQuestion._orientation;
            _randomizePositions = multipleChoiceQuestion._randomizePositions;
            _answerImageSize = multipleChoiceQuestion._answerImageSize;
            _numVisible = multipleChoiceQuestion._numVisible;
            this.Divider.Thickness = multipleChoiceQuestion.Divider.Thickness;
            this.Divider.Orientation = multipleChoiceQuestion.Divider.Orientation;
            this.Divider.Location = multipleChoiceQuestion.Divider.Location;

            DrawDivider = multipleChoiceQuestion.DrawDivider;

            // Runs after base.CopyOrClone, so `_question` and `_answers` are rebound to this
            // object's children as they stand after the base copy.
            SetChildren(SetChildrenOp.GetAnswers);

            // Applies the copied visible count to the rebound answers.
            SetVisibility();
            PendLayout();
        }

        private void OnAnswersChanged()
        {
            // Children are synced first so the collection and the child list agree; then the
            // answer style, then the layout, run on the same answers.
            SetChildren(SetChildrenOp.AddAnswers);
            SetAnswerStyle();
            LayoutQuestion();
        }

        private void ResetLiveImages()
        {
            foreach (MultipleChoiceAnswer answer in _answers)
            {
                // Each answer's cached live image is reset, forcing it to be rebuilt.
                answer.ResetLiveImage(true);
            }
        }

        /// <summary>
        /// Question-to-answers spacing, in pixels: the font height, capped at a maximum.
        /// </summary>
        private int QuestionAnswerSpacing
        {
            get
            {
                // Font height rounded to whole pixels, then capped. For example, 14.6 gives 15 and
                // 26 gives the cap of 20.
                int ret = (int)(FontCalculatorFactory.Create().GetHeight(Font) + 0.5);
                if (ret > _maxSpacing)
                {
                    ret = _maxSpacing;
                }
                return ret;
            }
        }

        /// <summary>
        /// Get maximum possible answer extent. (Maximum height & max width)
        /// </summary>
        /// <param name="rAvailable">Aviable rectangle.</param>
        /// <param name="visibleAnswers">Visible answers only.</param>
        /// <returns>Maximum possible answer extent.</returns>
        private Size GetMaxAnswerExtent(Rectangle rAvailable, MultipleChoiceAnswerCollection visibleAnswers)
        {
            // Starts at -1 so any measured extent, even 0, replaces it.
            Size ret = new Size(-1, -1);

            // Label-only answers share the area equally: the full height, and width divided by the
            // count. For example, 600 wide with 4 answers gives 150 each. The caller never passes
            // an empty collection.
            if (AnswerLayout == SmartSymLayout.LabelOnlyCenter)
            {
                ret.Height = rAvailable.Height;
                ret.Width = rAvailable.Width / visibleAnswers.Count;
            }
            else
            {
                foreach (MultipleChoiceAnswer ans in visibleAnswers)
                {
                    // Go thru the answers defining max extent.
                    ans.CheckSize = _answerImageSize;
                    // Each answer is measured inside the whole area; SetAnswersRects later
                    // overwrites this temporary bounding box.
                    ans.BoundingBox = rAvailable;

                    Rectangle rExtent = ans.GetContentExtents();
                    if (rExtent.Width > ret.Width)
                    {
                        ret.Width = rExtent.Width;
                    }
                    if (rExtent.Height > ret.Height)
                    {
                        ret.Height = rExtent.Height;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Set answer extents.
        /// </summary>
        /// <param name="rAvailable">Rectangle the answers occupy.</param>
        /// <param name="visibleAnswers">Answers that are visible.</param>
        /// <returns>Rectangle that afterwards covers area occupied by answers.</returns>
        private Rectangle SetAnswersRects(Rectangle rAvailable, MultipleChoiceAnswerCollection visibleAnswers)
        {
            if (visibleAnswers.Count == 0)
            {
                // With nothing visible the area is returned unchanged and no answer is positioned.
                return rAvailable;
            }

            Size maxSize = GetMaxAnswerExtent(rAvailable, visibleAnswers);
            Size groupSize = Size.Empty;
            int answerSpacing = QuestionAnswerSpacing;
            // Gaps sit only between answers; for example, 4 answers with 15 px spacing need 45 px.
            int totalSpacing = (visibleAnswers.Count - 1) * answerSpacing;
            
            if (_orientation == Orientation.Horizontal)
            {
                // In a row the group is count × widest answer. For example, 4 answers 140 wide, 15
                // px spacing and 500 available give 605 > 500. The group shrinks to 455 and each
                // answer to 113 (455 / 4, truncated).
                groupSize.Width = visibleAnswers.Count * maxSize.Width;
                groupSize.Height = maxSize.Height;

                // Check if the maximal width exceeds the width of the rectangle that is reserved for all the answers.
                // And correct answer width if necessary. Height is even not checked. 
                // Answers height area is aways calculated as total area hight so we don't need to check it here.
                if (groupSize.Width + totalSpacing > rAvailable.Width)
                {
                    groupSize.Width = rAvailable.Width - totalSpacing;
                    maxSize.Width = groupSize.Width / visibleAnswers.Count;
                }
            }
            else
            {
                groupSize.Width = maxSize.Width;
                // In a column the same check runs on heights, shrinking each answer to an equal
                // share of the height left after gaps.
                groupSize.Height = visibleAnswers.Count * maxSize.Height;

                if (groupSize.Height + totalSpacing > rAvailable.Height)
                {
                    groupSize.Height = rAvailable.Height - totalSpacing;
                    maxSize.Height = groupSize.Height / visibleAnswers.Count;
                }
            }

            // Get the aspect rectangle for answers.
            // Add the spacing between answers to the group extent.
            if (_orientation == Orientation.Horizontal)
            {
                // The group extent, gaps included, is fitted into the available area with the
                // question label's justification; the result's top-left corner is where placement
                // starts.
                rAvailable = PelteMex.Core.Common.AspectRect(groupSize.Width + totalSpacing, groupSize.Height, rAvailable, HorzJust, VertJust);
            }
            else
            {
                rAvailable = PelteMex.Core.Common.AspectRect(groupSize.Width, groupSize.Height + totalSpacing, rAvailable, HorzJust, VertJust);
            }

            // Every answer gets the same size, and each one is offset from the previous by its
            // size plus the spacing.
            int x = rAvailable.Left;
            int y = rAvailable.Top;
            int width = maxSize.Width;
            int height = maxSize.Height;

            Rectangle ret = Rectangle.Empty;
            bool first = true;

            // Iterate thru all the answers.
            foreach (MultipleChoiceAnswer ans in visibleAnswers)
            {
                Rectangle r = new Rectangle(x, y, width, height);

                ans.BoundingBox = r;
                if (first)
                {
                    // The returned rectangle is the union of all placed answers, which
                    // LayoutQuestion stores as `_answersRect`.
                    ret = r;
                    first = false;
                }
                else
                {
                    ret = Rectangle.Union(ret, r);
                }

                if (_orientation == Orientation.Horizontal)
                {
                    x += width + answerSpacing;
                }
                else
                {
                    y += height + answerSpacing;
                }
            }

            return ret;
        }

        private void CheckDividerBounds()
        {
            // Keeps the divider inside the client rectangle along the axis it moves on: top and
            // bottom for above/below layouts, left and right otherwise.
            Rectangle clientRect = ClientRect;

            if ((_layout == MultipleChoiceLayout.QuestionAboveAnswers) || (_layout == MultipleChoiceLayout.QuestionBelowAnswers))
            {
                // Update divider extents.
                if (this.Divider.Top < clientRect.Top)
                {
                    this.Divider.Top = clientRect.Top;
                }
                if (this.Divider.Bottom > clientRect.Bottom)
                {
                    this.Divider.Bottom = clientRect.Bottom;
                }
            }
            else
            {
                // Update divider extents.
                if (this.Divider.Left < clientRect.Left)
                {
                    this.Divider.Left = clientRect.Left;
                }
                if (this.Divider.Right > clientRect.Right)
                {
                    this.Divider.Right = clientRect.Right;
                }
            }
        }

        private void AdjustForDivider(ref int wid, ref int hgt)
        {
            // A positive divider location replaces the measured question size with the distance to
            // the divider, less half the spacing. For example, above with Divider.Top 80 and
            // spacing 15 gives 73. Below with height 300 and Divider.Bottom 200 gives 93.
            if (this.Divider.Location > 0)
            {
                int halfSpacing = QuestionAnswerSpacing / 2;

                // Check the divider position.
                if (_layout == MultipleChoiceLayout.QuestionAboveAnswers)
                {
                    hgt = this.Divider.Top - halfSpacing;
                }
                else if (_layout == MultipleChoiceLayout.QuestionBelowAnswers)
                {
                    hgt = ClientRect.Height - (this.Divider.Bottom + halfSpacing);
                }
                else if (_layout == MultipleChoiceLayout.QuestionLeftOfAnswers)
                {
                    wid = this.Divider.Left - halfSpacing;
                }
                else
                {
                    wid = ClientRect.Width - (this.Divider.Right + halfSpacing);
                }
            }
        }

        private void InitDivider(MultipleChoiceLayout oldLayout)
        {
            // Nothing happens when the layout is unchanged and the divider already has a position.
            if ((oldLayout == _layout) && (this.Divider.Location > 0))
            {
                // Nothing to do here.
                return;
            }

            int halfSpacing = QuestionAnswerSpacing / 2;
            Rectangle clientRect = ClientRect;

            // No position yet: the divider is placed half the spacing past the first block from
            // the last layout, the question for above/left and the answers for below/right.
            if (this.Divider.Location < 0)
            {
                // Divider has not been initialized yet.
                if (_layout == MultipleChoiceLayout.QuestionAboveAnswers)
                {
                    this.Divider.Orientation = Orientation.Horizontal;
                    this.Divider.Location = _questionRect.Bottom + halfSpacing;
                }
                else if (_layout == MultipleChoiceLayout.QuestionBelowAnswers)
                {
                    this.Divider.Orientation = Orientation.Horizontal;
                    this.Divider.Location = _answersRect.Bottom + halfSpacing;
                }
                else if (_layout == MultipleChoiceLayout.QuestionLeftOfAnswers)
                {
                    this.Divider.Orientation = Orientation.Vertical;
                    this.Divider.Location = _questionRect.Right + halfSpacing;
                }
                else
                {
                    this.Divider.Orientation = Orientation.Vertical;
                    this.Divider.Location = _answersRect.Right + halfSpacing;
                }
            }
            else
            {
                // Change divider orientation if necessary.
                if (oldLayout == MultipleChoiceLayout.QuestionAboveAnswers)
                {
                    if (_layout == MultipleChoiceLayout.QuestionBelowAnswers)
                    {
                        this.Divider.Orientation = Orientation.Horizontal;
                        // Switching between above and below mirrors the position; for example,
                        // bottom 300 and location 80 give 220.
                        this.Divider.Location = clientRect.Bottom - this.Divider.Location; // Invert the position in Y.
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionLeftOfAnswers)
                    {
                        // Above to left only changes orientation, so the vertical offset is reused
                        // as a horizontal one.
                        this.Divider.Orientation = Orientation.Vertical;
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionRightOfAnswers)
                    {
                        this.Divider.Orientation = Orientation.Vertical;
                        this.Divider.Location = clientRect.Right - this.Divider.Location; // Invert the position in X.
                    }
                }
                else if (oldLayout == MultipleChoiceLayout.QuestionBelowAnswers)
                {
                    if (_layout == MultipleChoiceLayout.QuestionAboveAnswers)
                    {
                        this.Divider.Orientation = Orientation.Horizontal;
                        this.Divider.Location = clientRect.Bottom - this.Divider.Location;
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionLeftOfAnswers)
                    {
                        this.Divider.Orientation = Orientation.Vertical;
                        this.Divider.Location = clientRect.Bottom - this.Divider.Location;
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionRightOfAnswers)
                    {
                        this.Divider.Orientation = Orientation.Vertical;
                        // Below to right first mirrors vertically, then mirrors horizontally. For
                        // example, bottom 300, right 400 and location 250 give 400 - 50 = 350.
                        this.Divider.Location = clientRect.Right - (clientRect.Bottom - this.Divider.Location);
                    }
                }
                else if (oldLayout == MultipleChoiceLayout.QuestionLeftOfAnswers)
                {
                    if (_layout == MultipleChoiceLayout.QuestionRightOfAnswers)
                    {
                        this.Divider.Orientation = Orientation.Vertical;
                        this.Divider.Location = clientRect.Right - this.Divider.Location;
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionAboveAnswers)
                    {
                        // Left to above keeps the value and only changes orientation, the mirror
                        // case of above to left.
                        this.Divider.Orientation = Orientation.Horizontal;
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionBelowAnswers)
                    {
                        this.Divider.Orientation = Orientation.Horizontal;
                        this.Divider.Location = clientRect.Bottom - this.Divider.Location;
                    }
                }
                else if (oldLayout == MultipleChoiceLayout.QuestionRightOfAnswers)
                {
                    if (_layout == MultipleChoiceLayout.QuestionLeftOfAnswers)
                    {
                        this.Divider.Orientation = Orientation.Vertical;
                        this.Divider.Location = clientRect.Right - this.Divider.Location;
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionAboveAnswers)
                    {
                        this.Divider.Orientation = Orientation.Horizontal;
                        this.Divider.Location = clientRect.Right - this.Divider.Location;
                    }
                    else if (_layout == MultipleChoiceLayout.QuestionBelowAnswers)
                    {
                        this.Divider.Orientation = Orientation.Horizontal;
                        // Right to below mirrors in X, then in Y. For example, right 400, bottom
                        // 300 and location 250 give 300 - 150 = 150.
                        this.Divider.Location = clientRect.Bottom - (clientRect.Right - this.Divider.Location);
                    }
                }
            }

            // Whatever mapping ran, the result is clamped to the client area.
            CheckDividerBounds();
        }

        private void LayoutQuestion()
        {
            // Layout waits until the object has a bounding box and a question label.
            if ((_boundingBox.IsEmpty) || (_question == null))
            {
                return;
            }

            Rectangle rClient = ClientRect;

            // reset origin to (0, 0)
            // so that the offset from the boundingbox origin
            // will be 0 
            rClient.X = rClient.Y = 0;

            MultipleChoiceAnswerCollection vis = VisibleAnswers;

            // The label first gets the whole client area, so its text extent below is measured
            // against the full width.
            _question.BoundingBox = rClient;

            // Despite its name, this holds the full QuestionAnswerSpacing, so the answers area is
            // inset by the whole spacing.
            int halfSpacing = QuestionAnswerSpacing;
            int wid = 0, hgt = 0;

            // check how large the Label would be in the client rect
            float fwid = 0;
            float fhigh = 0;
            _question.GetTextExtent(out fwid, out fhigh);
            wid = (int)(fwid + .5);
            hgt = (int)(fhigh + .5);

            // The divider must fit in the gap; for example, spacing 10 limits thickness to 8.
            if (this.Divider.Thickness > QuestionAnswerSpacing - 2)
            {
                this.Divider.Thickness = QuestionAnswerSpacing - 2;
            }

            // Once the divider has been placed, its position, not the text size, decides the
            // question's share.
            AdjustForDivider(ref wid, ref hgt);

            switch (_layout)
            {
                case MultipleChoiceLayout.QuestionAboveAnswers:
                    // Question on top. For example, client 400×300, question height 60 and spacing
                    // 15 give question (0,0,400,60) and answers area (0,75,400,225).
                    _questionRect = new Rectangle(rClient.X, rClient.Y, rClient.Width, hgt);
                    Rectangle answersLayoutRect = new Rectangle(rClient.X, rClient.Y + hgt, rClient.Width, rClient.Height - hgt);
                    answersLayoutRect.Y += halfSpacing;
                    answersLayoutRect.Height -= halfSpacing;
                    _answersRect = SetAnswersRects(answersLayoutRect, vis);
                    _question.BoundingBox = _questionRect;
                    break;

                case MultipleChoiceLayout.QuestionBelowAnswers:
                    // Question at the bottom; the answers get the height above it minus the
                    // spacing.
                    _questionRect = new Rectangle(rClient.Left, rClient.Bottom - hgt, rClient.Width, hgt);
                    Rectangle answerLayoutRect = new Rectangle(rClient.Left, rClient.Top, rClient.Width, rClient.Height - hgt);
                    answerLayoutRect.Height -= halfSpacing;
                    _answersRect = SetAnswersRects(answerLayoutRect, vis);
                    _question.BoundingBox = _questionRect;
                    break;

                case MultipleChoiceLayout.QuestionLeftOfAnswers:
                    // Question on the left with its measured or divider width; the answers start
                    // one spacing to its right.
                    _questionRect = new Rectangle(rClient.Left, rClient.Top, wid, rClient.Height);
                    Rectangle ansLayoutRect = new Rectangle(_questionRect.Right, rClient.Top, rClient.Width - wid, rClient.Height);
                    ansLayoutRect.X += halfSpacing;
                    ansLayoutRect.Width -= halfSpacing;
                    _answersRect = SetAnswersRects(ansLayoutRect, vis);
                    _question.BoundingBox = _questionRect;
                    break;

                case MultipleChoiceLayout.QuestionRightOfAnswers:
                    // Question on the right; the answers get the remaining width minus the
                    // spacing.
                    _questionRect = new Rectangle(rClient.Right - wid, rClient.Top, wid, rClient.Height);
                    Rectangle an_LayoutRect = new Rectangle(rClient.Left, rClient.Top, rClient.Width - wid, rClient.Height);
                    an_LayoutRect.Width -= halfSpacing;
                    _answersRect = SetAnswersRects(an_LayoutRect, vis);
                    _question.BoundingBox = _questionRect;
                    break;
            }

            // After the first full layout the rectangles are valid, so an unplaced divider is
            // positioned from them; passing the current layout selects only the unplaced branch.
            if (this.Divider.Location < 0)
            {
                InitDivider(_layout);
            }
        }

        private void SetChildren(SetChildrenOp op)
        {
            // Check reentrancy.
            if (_inSetChildren)
            {
                return;
            }

            _inSetChildren = true;

            if (op == SetChildrenOp.GetAnswers)
            {
                // The collection is rebuilt from the children during the scan below.
                _answers.Clear();
            }

            // Checkboxes will convert into answers.
            var tmpAnswers = new List<MultipleChoiceAnswer>();

            bool labelFound = false;
            bool answerFound = false;
            bool checkBoxFound = false;

            int scannedAnswers = 0;

            // Iterate thru all the children.
            // Identify and cache a label and answers.
            foreach (var child in Children)
            {
                if (child is Label)
                {
                    // If several Label children exist, the last one becomes the question.
                    _question = child as Label;
                    labelFound = true;
                }
                else if (child is MultipleChoiceAnswer)
                {
                    // This object may be in smartsym.
                    MultipleChoiceAnswer ans = child as MultipleChoiceAnswer;
                    if (ans != null)
                    {
                        // In AddAnswers mode, answer children are not collected and answerFound
                        // stays false, so they are replaced below.
                        if (op != SetChildrenOp.AddAnswers)
                        {
                            answerFound = true;
                            _answers.Add(ans);
                        }
                    }
                }
                else if (child is Checkbox)
                {
                    Checkbox chk = child as Checkbox;
                    if (chk != null)
                    {
                        // Correctness comes from the check box's position among check boxes only,
                        // matched against the stored correctIdx list.
                        checkBoxFound = true;

                        // Determine if answer is correct.
                        bool correct = IsCorrect(scannedAnswers++, _oldCorrectIdxString);

                        // We just need to grab the needed information from the existing checkboxes.
                        // Answers will be recreated using copy constructor specific for the answers.
                        MultipleChoiceAnswer answer = new MultipleChoiceAnswer(chk.MainWindow);
                        answer.Copy(chk);
                        answer.Correct = correct;

                        tmpAnswers.Add(answer);
                    }

                }
            }

            // A label known to this object but not yet a child, for example one just created by a
            // setter, is attached.
            if (!labelFound && (_question != null))
            {
                AddChild(_question);
            }


            if (!answerFound)
            {
                // Everything but the question is removed when answers are being re-pushed or check
                // boxes are being converted; a GetAnswers scan with no answers and no check boxes
                // removes nothing.
                if (op == SetChildrenOp.AddAnswers || checkBoxFound)
                {
                    RemoveChildrenExcept(_question, false, false);
                }

                if (checkBoxFound)
                {
                    scannedAnswers = 0;
                    for (; scannedAnswers < tmpAnswers.Count; scannedAnswers++)
                    {
                        // Converted answers become children; otherwise `_answers` is added, which
                        // in GetAnswers mode was cleared and adds nothing.
                        AddChild(tmpAnswers[scannedAnswers]);
                    }
                }
                else
                {
                    scannedAnswers = 0;
                    for (; scannedAnswers < _answers.Count; scannedAnswers++)
                    {
                        AddChild(_answers[scannedAnswers]);
                    }
                }
            }

            _answers.TagVisibility();

            // Released before the recursive call below, or that call would return at once.
            _inSetChildren = false;

            // we just converted old checkboxes into answers
            if (checkBoxFound)
            {
                // The converted answers are now children, so a GetAnswers pass reads them into
                // `_answers`. No check boxes remain, so it does not recurse again, and the page is
                // marked dirty.
                this.SetChildren(SetChildrenOp.GetAnswers);
                if (PageOf() != null)
                {
                    PageOf().IsDirty = true;
                }
            }

            // Resolves the unset count only after the answers are known.
            if (_numVisible == -1)
            {
                _numVisible = _answers.Count;
            }
        }

        private void SetVisibility()
        {
            // Start with the assumption that every answer is visible.
            foreach (MultipleChoiceAnswer ans in _answers)
            {
                ans.Hidden = false;
            }

            // The count is clamped to at most the number of answers and at least the number of
            // correct answers, and the clamped value is stored.
            if (_numVisible > _answers.Count)
            {
                _numVisible = _answers.Count;
            }

            if (_numVisible == _answers.Count)
            {
                return;
            }

            // Turn off the needed number of answers.
            // Never hide a correct answer.
            MultipleChoiceAnswerCollection correctAnswers = CorrectAnswers;
            if (_numVisible < correctAnswers.Count)
            {
                _numVisible = correctAnswers.Count;
            }

            // First delimit the actual number of the answers must be hidden.
            int numToHide = _answers.Count - _numVisible;

            // Now hide them.
            var incorrectAnswers = IncorrectAnswers;
            // Hiding starts from the last incorrect answer and moves backwards, so the current
            // order decides which ones disappear.
            for (int i = incorrectAnswers.Count - 1; ((numToHide > 0) && (i >= 0)); numToHide--, i--)
            {
                incorrectAnswers[i].Hidden = true;
            }
        }

        private void SetAnswerStyle()
        {
            // More than one correct answer makes every answer a check box; zero or one makes them
            // all radio buttons.
            if (CorrectAnswers.Count > 1)
            {
                // Set all answers to CheckBoxes.
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.CheckboxType = CheckboxType.CheckBox;
                }
            }
            else
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.CheckboxType = CheckboxType.RadioButton;
                }
            }
        }

        private bool IsCorrect(int idx, string indices)
        {
            // Splits the comma list and compares each entry, parsed with fallback 0, to the index;
            // for example, "0,2" matches index 2 but not index 1.
            string[] arr = indices.Split(',');
            if (arr.Length == 0)
            {
                return false;
            }

            foreach (string val in arr)
            {
                if (TextConverter.Int(val, 0) == idx)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enumerates properties of the object.
        /// </summary>
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            // Lists the properties this object exposes, in a fixed order; each name matches a
            // property of this class or its base.
            yield return new AtomPropertyDef("Shape", AtomPropertyType.Shape);
            yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
            yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
            yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
            yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
            yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
            yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("Answers", AtomPropertyType.MultipleChoiceAnswers);
            yield return new AtomPropertyDef("AnswerLayout", AtomPropertyType.SymLayout);
            yield return new AtomPropertyDef("Layout", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("AnswerOrientation", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("AnswerImageSize", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("NumVisible", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("RandomOrder", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("QuestionText", AtomPropertyType.RawText);
            yield return new AtomPropertyDef("QuestionMarkup", AtomPropertyType.RichText);
            yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
            yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
            yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
            yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
            yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);
        }
        #region Theme

        /// <summary>
        /// Gets theme class type.
        /// </summary>
        public override ThemeClassType ClassType
        {
            // The theme treats this object as a state control.
            get { return ThemeClassType.StateControl; }
        }

        /// <summary>
        /// Theme SubClassId value.
        /// </summary>
        public override ThemeSubClassIdRef SubClassId
        {
            get
            {
                // The first answer supplies the subclass id, with a default one when the
                // collection is missing or empty; the setter applies it to every answer and
                // re-lays out.
                return _answers == null ? new ThemeSubClassIdRef()
                    : _answers.Count <= 0 ? new ThemeSubClassIdRef()
                    : _answers[0].SubClassId;
            }
            set
            {
                foreach (MultipleChoiceAnswer ans in _answers)
                {
                    ans.SubClassId = value;
                }

                PendLayout();
            }
        }
        #endregion
    }
}
