using System;
using System.Collections.Generic;
using System.Collections;

namespace PelteMex.Atom
{
  /// <summary>
  /// Handles collections of MultipleChoiceAnswers.
  /// </summary>
  public class MultipleChoiceAnswerCollection : IEnumerable
  {
    public MultipleChoiceAnswerCollection(MultipleChoiceQuestion owner)
    {
      _owner = owner;
      _answers = new List<MultipleChoiceAnswer>();
      _zOrderStart = new List<MultipleChoiceAnswer>();
    }

    public MultipleChoiceQuestion Owner
    {
      get { return _owner; }
    }

    /// <summary>
    /// Convenience routine to add a default MultipleChoiceAnswer with the
    /// specified text to my list of answers.
    /// </summary>
    public MultipleChoiceAnswer Add(string text)
    {
      return Add(text, false);
    }

    /// <summary>
    /// Convenience routine to add a default MultipleChoiceAnswer with the
    /// specified text to my list of answers.
    /// </summary>
    public MultipleChoiceAnswer Add(string markup, bool correct)
    {
      MultipleChoiceAnswer answer = null;
      if (0 == _answers.Count)
      {
        // With no answers yet, the window comes from the owning question, so the owner must not be
        // null here.
        answer = new MultipleChoiceAnswer(_owner.MainWindow);
      }
      else
      {
        answer = new MultipleChoiceAnswer(_answers[0].MainWindow);
        // Later answers copy the first one's settings so new answers match the existing look; the
        // fields set below then override the copied values.
        answer.Copy(_answers[0]);
      }
      answer.MarkedUpText = markup;
      answer.Correct = correct;
      answer.CheckedSymbolRef = null;
      answer.UncheckedSymbolRef = null;
      answer.ShowFrame = true;
      answer.MaintainAspect = true;
      Add(answer);
      // Add appends, so this is the answer just created.
      return _answers[_answers.Count - 1];
    }

    public void Add(MultipleChoiceAnswer added)
    {
      // Setting Question lets the answer notify this owner when it is checked.
      added.Question = _owner;
      _answers.Add(added);
    }

    /// <summary>
    /// Convenience routine to remove the specified MultipleChoiceAnswer.
    /// </summary>
    public void Remove(MultipleChoiceAnswer answerIn)
    {
      if (null != answerIn)
      {
        MultipleChoiceAnswer answerMatch = null;

        // Matching uses Equals and only the first match is removed; a null or absent answer is
        // ignored.
        foreach(MultipleChoiceAnswer answer in _answers)
        {
          if (answer.Equals(answerIn))
          {
            answerMatch = answer;
            break;
          }
        }

        if (null != answerMatch)
        {
          _answers.Remove(answerMatch);
        }
      }
    }

    /// <summary>
    /// Return the number of answers this collection has.
    /// </summary>
    public int Count
    {
      get { return _answers.Count; }
    }

    /// <summary>
    /// Clear all items from this collection.
    /// </summary>
    public void Clear()
    {
      _answers.Clear();
    }

    /// <summary>
    /// Return the index of the answer with given text value, or -1 if 
    /// the text is not found.
    /// </summary>
    public int IndexOf(string answerText)
    {
      for (int i = 0; i < _answers.Count; i++)
      {
        // The first answer whose text matches exactly, case included, wins.
        if ((_answers[i]).Text == answerText)
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Return the index of the specified answer, or -1 if not found.
    /// </summary>
    public int IndexOf(MultipleChoiceAnswer answer)
    {
      for (int i = 0; i < _answers.Count; i++)
      {
        if ((_answers[i]).Equals(answer))
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Randomizes the order of the answers in place.  Note that this means it
    /// is possible to end up with the same order as before.
    /// </summary>
    public void Randomize()
    {
      // Each pass picks a random remaining answer and moves it to the new list, so every answer is
      // kept exactly once.
      if (_answers.Count > 0)
      {
        int count = _answers.Count;
        List<MultipleChoiceAnswer> newAnswers = new List<MultipleChoiceAnswer>();
        while (newAnswers.Count != count)
        {
          MultipleChoiceAnswer answer = _answers[_rand.Next(_answers.Count)];
          newAnswers.Add(answer);
          _answers.Remove(answer);
        }
        // The list object is replaced, so enumerators or references to the old list no longer
        // track the answers.
        _answers = newAnswers;
      }
    }

    public void TagVisibility()
    {
      // The current order is snapshotted; ZOrderedAnswers returns this snapshot even after
      // Randomize or later Add and Remove calls.
      _zOrderStart.Clear();
      foreach (MultipleChoiceAnswer answer in _answers)
        _zOrderStart.Add(answer);
    }

    public MultipleChoiceAnswerCollection ZOrderedAnswers
    {
      get
      {
        // The new collection sets Question on each answer to this owner again as it adds them.
        MultipleChoiceAnswerCollection newAnswers = new MultipleChoiceAnswerCollection(_owner);
        foreach (MultipleChoiceAnswer answer in _zOrderStart)
          newAnswers.Add(answer);
        return newAnswers;
      }
    }

    public MultipleChoiceAnswer this[int index]
    {
      get 
      {
        // Out-of-range reads return null rather than throwing, and out-of-range writes below are
        // ignored.
        if (index < 0 || index > (_answers.Count - 1))
          return null;
        return _answers[index];
      }

      set
      {
        if (index >= 0 && index < _answers.Count)
        {
          _answers[index] = value;
        }
      }
    }

    // --------------------------------------------------------------------
    // -- copy (safe and typed)
    // --------------------------------------------------------------------
    public void Copy(MultipleChoiceAnswerCollection copy)
    {
      if (Equals(copy))
        return;

      // Only the answer list is cleared; the z-order snapshot is kept.
      Clear(); // clears the arrays

      // Copied answers are attached to this collection's owner, not the source collection's.

      foreach (MultipleChoiceAnswer copyAnswer in copy._answers)
      {
        // Each answer is duplicated rather than shared, so edits to the copy do not affect the
        // source.
        MultipleChoiceAnswer newAnswer = new MultipleChoiceAnswer(copyAnswer.MainWindow);
        newAnswer.Copy(copyAnswer);
        Add(newAnswer);
      }
    }

    public IEnumerator GetEnumerator()
    {
      return _answers.GetEnumerator();
    }

    private MultipleChoiceQuestion _owner;
    private List<MultipleChoiceAnswer> _answers;
    private List<MultipleChoiceAnswer> _zOrderStart;
    /// <summary>
    /// One shared generator avoids repeated seeds from instances created in quick succession.
    /// </summary>
    static Random _rand = new Random();
  }
}
