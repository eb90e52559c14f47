/*
 * Exposes a multiple-choice question atom to the action scripting layer, so scripts can create
 * one, change its display settings, manage its answers and check its answers. A wrapper comes from
 * CreateFromAtom for an existing atom or from NewMultipleChoiceQuestion for a new one. After that,
 * every property and query forwards to the wrapped question held in _questionAtom. Answer lists
 * pass through MakeAseListVar, which filters the question's visible answers and wraps each one
 * with AtomContext.AtomWrapper before handing back an AseListVar.
 */
using System.Collections;
using System.Collections.Generic;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;

namespace PelteMex.AseAtom
{
    [ActionAttr(strDescriptionKey: "this_DescriptionKey", enCategory: ActionCategory.MultipleChoice)]
    public class AtomMultipleChoiceQuestionRef : AtomRef
    {
        /// <summary>
        /// Holds the same instance given to the base constructor, kept with its concrete type so
        /// members can reach question-specific features without casting.
        /// </summary>
        public MultipleChoiceQuestion _questionAtom;

        public AtomMultipleChoiceQuestionRef(MultipleChoiceQuestion question)
            : base(question)
        {
            _questionAtom = question;
        }

        /// <summary>
        /// The as-cast gives null for a null atom or for any atom that is not a
        /// MultipleChoiceQuestion, so callers must handle a null result instead of expecting an
        /// exception.
        /// </summary>
        public static AtomMultipleChoiceQuestionRef CreateFromAtom(Atom.Atom atom)
        {
            var t = atom as MultipleChoiceQuestion;
            if (null == t)
            {
                return null;
            }

            return new AtomMultipleChoiceQuestionRef(t);
        }

        [ActionAttr(strDescriptionKey: "MCQ_New_Description")]
        public static AtomMultipleChoiceQuestionRef NewMultipleChoiceQuestion(AtomContext context, string name,
            AseRectangle rect)
        {
            // The question is tied to the context's main window, and its bounds come from an
            // explicit conversion of the script rectangle. It is placed on the current page before
            // the wrapper is returned, so the caller gets an atom that is already on the page.
            var t = new MultipleChoiceQuestion(context.MainWindow);
            t.BoundingBox = (System.Drawing.Rectangle)rect;
            t.Name = name;

            AddAtomToCurrentPage(context, t);

            return new AtomMultipleChoiceQuestionRef(t);
        }

        /// <summary>
        /// Like the properties below, this passes values straight to the question with no checks
        /// here, so any range rules come from the question itself.
        /// </summary>
        public SmartSymLayout AnswerLayout
        {
            [ActionAttr(strDescriptionKey: "MCQ_GetAnswerLayout_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            get { return _questionAtom.AnswerLayout; }
            [ActionAttr(strDescriptionKey: "MCQ_SetAnswerLayout_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            [param: ActionParam(ActionParamType.Enum, "MCQ_SetAnswerLayoutParam_DescriptionKey")]
            set { _questionAtom.AnswerLayout = value; }
        }

        public Orientation AnswerOrientation
        {
            [ActionAttr(strDescriptionKey: "MCQ_GetOrientation_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            get { return _questionAtom.AnswerOrientation; }
            [ActionAttr(strDescriptionKey: "MCQ_SetOrientation_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            [param: ActionParam(ActionParamType.Enum, "MCQ_SetOrientationParam_DescriptionKey")]
            set { _questionAtom.AnswerOrientation = value; }
        }

        public int AnswerImageSize
        {
            [ActionAttr(strDescriptionKey: "MCQ_GetAnswerImageSize_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            get { return _questionAtom.AnswerImageSize; }
            [ActionAttr(strDescriptionKey: "MCQ_SetAnswerImageSize_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            set { _questionAtom.AnswerImageSize = value; }
        }

        public int NumVisible
        {
            [ActionAttr(strDescriptionKey: "MCQ_GetNumVisible_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            get { return _questionAtom.NumVisible; }
            [ActionAttr(strDescriptionKey: "MCQ_SetNumVisible_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            set { _questionAtom.NumVisible = value; }
        }

        public MultipleChoiceLayout Layout
        {
            [ActionAttr(strDescriptionKey: "MCQ_GetLayout_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            get { return _questionAtom.Layout; }
            [ActionAttr(strDescriptionKey: "MCQ_SetLayout_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            [param: ActionParam(ActionParamType.Enum, "MCQ_SetLayoutParam_DescriptionKey")]
            set { _questionAtom.Layout = value; }
        }

        public bool RandomOrder
        {
            [ActionAttr(strDescriptionKey: "MCQ_GetRandomOrder_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            get { return _questionAtom.RandomOrder; }
            [ActionAttr(strDescriptionKey: "MCQ_SetRandomOrder_DescriptionKey")]
            [ActionParam(ActionParamType.ScreenObject)]
            [param: ActionParam(ActionParamType.Bool)]
            set { _questionAtom.RandomOrder = value; }
        }

        [ActionAttr(strDescriptionKey: "MCQ_IsCorrect_Description")]
        [ActionParam(ActionParamType.ScreenObject)]
        public bool IsCorrect()
        {
            return _questionAtom.IsCorrect();
        }

        [ActionAttr(strDescriptionKey: "MCQ_IsCompletelyCorrect_Description")]
        [ActionParam(ActionParamType.ScreenObject)]
        public bool IsCompletelyCorrect()
        {
            return _questionAtom.IsCompletelyCorrect();
        }

        [ActionAttr(strDescriptionKey: "MCQ_AddAnswer_Description")]
        [ActionParam(ActionParamType.ScreenObject)]
        public void AddAnswer(
            [ActionParam(ActionParamType.RichText, "MCQ_RichTextDescriptionA")]
            string text,
            [ActionParam(ActionParamType.Symbol, "MCQ_SymbolDescription")]
            string symId, [ActionParam(ActionParamType.Bool)] bool correct)
        {
            // AddAnswer returns the new answer's index, which is then used to reach that answer.
            // Resolving the same symId for both the checked and unchecked references makes the
            // answer show the same image whether or not it is selected.
            var index = _questionAtom.AddAnswer(text, correct);
            // the AddAnswer function sets the label and the symbol.  We need to assign each image type seperatly
            _questionAtom.Answers[index].CheckedSymbolRef =
                AtomSymbolRef.GetSymbolRef(_questionAtom.MainWindow.MediaManager, symId);
            _questionAtom.Answers[index].UncheckedSymbolRef =
                AtomSymbolRef.GetSymbolRef(_questionAtom.MainWindow.MediaManager, symId);
        }

        [ActionAttr(strDescriptionKey: "MCQ_RemoveAnswer_Description")]
        [ActionParam(ActionParamType.ScreenObject)]
        public void RemoveAnswer(int which)
        {
            // Scripts count answers from 1 but the question counts from 0, so which = 1 removes
            // index 0 and which = 3 removes index 2. A value of 0 reaches the question as -1.
            _questionAtom.RemoveAnswer(which - 1);
        }

        [ActionAttr(strDescriptionKey: "MCQ_GetAnswers_Description")]
        [ActionParam(ActionParamType.ScreenObject)]
        public AseListVar GetAnswers(
            [ActionParam(ActionParamType.Enum,
                "MCQ_AnswerCollectionType_Description")]
            AnswerCollectionType which)
        {
            // Only VisibleAnswers is filtered, so even AnswerCollectionType.All leaves out answers
            // that are not visible.
            return MakeAseListVar(_questionAtom.VisibleAnswers, which);
        }

        [ActionAttr(strDescriptionKey: "MCQ_GetLastSelectedAnswer_Description")]
        [ActionParam(ActionParamType.ScreenObject)]
        public AtomRef GetLastSelectedAnswer()
        {
            // The wrapper reflects the question's current SelectedAnswer when called, so its
            // result depends on the last selection made.
            return AtomContext.AtomWrapper(_questionAtom.SelectedAnswer);
        }

        [ActionAttr(strDescriptionKey: "MCQ_IsAnswerCorrect_Description")]
        [ActionParam(ActionParamType.ScreenObject)]
        public bool IsAnswerCorrect(AtomCheckboxRef answer)
        {
            // An answer whose underlying check is not a MultipleChoiceAnswer counts as incorrect
            // rather than causing an error. A null answer argument throws a NullReferenceException
            // when its _check field is read.
            var mcChoice = answer._check as MultipleChoiceAnswer;

            return null != mcChoice && mcChoice.Correct;
        }

        #region Help functions

        /// <summary>
        /// The list starts with capacity answers.Count, which is the most it can hold. The else-if
        /// chain adds each choice at most once. For example, with 4 answers, 1 correct and 2
        /// checked, All gives 4 entries, Correct gives 1 and Selected gives 2. Any other which
        /// value gives an empty list.
        /// </summary>
        private static AseListVar MakeAseListVar(MultipleChoiceAnswerCollection answers,
            AnswerCollectionType which)
        {
            List<AtomRef> availList = new List<AtomRef>(answers.Count);
            foreach (MultipleChoiceAnswer choice in answers)
            {
                if (AnswerCollectionType.All == which)
                {
                    availList.Add(AtomContext.AtomWrapper(choice));
                }
                else if (AnswerCollectionType.Correct == which && choice.Correct)
                {
                    availList.Add(AtomContext.AtomWrapper(choice));
                }
                else if (AnswerCollectionType.Selected == which && choice.Checked)
                {
                    availList.Add(AtomContext.AtomWrapper(choice));
                }
            }

            // The filtered wrappers are returned as a script list variable, so scripts receive
            // AtomRef items and never the raw answer objects.
            return new AseListVar(availList);
        }

        #endregion
    }
}
