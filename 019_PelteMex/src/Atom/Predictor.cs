/*
 * Fills word prediction buttons found in the window with suggestions for the text typed so far.
 * FindButtons must run first: it walks the enabled, visible atom tree, collects WordPredictor
 * buttons in reading order, and groups phrase buttons by their tags. Predict then fills the
 * buttons in order with labels from the prediction engine. Once those run out, it fills the rest
 * with lexicon completions of the last typed word, ranked by frequency, and blanks any buttons
 * still left. A dictionary of words already shown, reset as the context changes, keeps repeats off
 * the buttons when PredictOnlyOnce is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using Brevity;
using PelteMex.LWData;
using PelteMex.Prediction;
using ProjectSys;

namespace PelteMex.Atom
{
	/// <summary>
	/// Do model-specific lexical prediction and fill the prediction buttons with the results.
	/// </summary>
	public class Predictor : IDisposable
	{
		private const int ButtonGraceY = 3;   // difference in Y between two prediction buttons before they are considered separate rows

		private const int MaxPhraseWords = 4;

		private readonly List<Button> _predictionButtonList;
		private readonly List<Button> _phrasePredictionButtonList;
		/// <summary>
		/// Lowercased words already put on a button in the current context. The int values are not
		/// read.
		/// </summary>
		private readonly Dictionary<string, int> _previousPredictionDictionary;
		private readonly Dictionary<string, int> _previousPhrasePredictionDictionary;
		private readonly List<List<Button>> _phraseTagGroupingList;
		
		/// <summary>
		/// Set by SuspendPrediction. While it is set, Predict only blanks every button.
		/// </summary>
		private bool _predictionSuspended;
		
		/// <summary>
		/// Lowercased context from the previous Predict call, compared with the new one to decide
		/// which repeat records to reset.
		/// </summary>
		private string _lastContext;

		public bool DoPrediction { get; set; }

		private static bool DoSymbolPrediction	{get{return true;}}
		private static bool PredictOnlyOnce		{get{return false;}}
		
		#region Construction
		
		public Predictor(IPredictionService predictionEngine)
		{
			PredictionEngine = predictionEngine;
			_predictionButtonList        = new List<Button>();
			_phrasePredictionButtonList  = new List<Button>();
			_previousPredictionDictionary= new Dictionary<string, int>();
			_previousPhrasePredictionDictionary= new Dictionary<string, int>();
			_phraseTagGroupingList 		 = new List<List<Button>>();
			_predictionSuspended		 = false;
			
			_lastContext                 = "";
		}
		
		private IPredictionService _predictionEngine;
		private IPredictionService PredictionEngine
		{
			get { return _predictionEngine; }
			// The validation handler is taken off the old engine before the swap, so an engine
			// that is replaced or disposed no longer calls back here.
			set
			{
				if (_predictionEngine != null)
				{
					_predictionEngine.OnSimpleValidation -= ValidatePredictOnlyOnce;
				}
				
				_predictionEngine = value;

				if (_predictionEngine != null && PredictOnlyOnce)
				{
					_predictionEngine.OnSimpleValidation += ValidatePredictOnlyOnce;
				}
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Predictor()
		{
			Dispose(false);
		}

		/// <summary>
		/// Learning data is flushed only on an explicit Dispose, not from the finalizer. In both
		/// cases the engine is detached.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				FlushUserData();
			}

			PredictionEngine = null;
		}
		
		public void FlushUserData()
		{
			if (PredictionEngine != null)
				PredictionEngine.FlushLearningData();
		}
		
		/// <summary>
		/// Engine validation hook: accepts a word only if it has not yet been predicted in this
		/// context.
		/// </summary>
		public bool ValidatePredictOnlyOnce(string lowerWord)
		{
			return !_previousPredictionDictionary.ContainsKey (lowerWord);
		}

		#endregion
		
		/// <summary>
		/// Must be called whenever the page's buttons change. Until then Predict works on the lists
		/// from the last call, or finds them empty and clears everything.
		/// </summary>
		public void FindButtons(MainWindow mainW)
		{
			_predictionButtonList.Clear();
			_phrasePredictionButtonList.Clear();
			_phraseTagGroupingList.Clear();
			RecurForButtons(mainW);
			BuildPhraseTagGrouping();
		}

		private void BuildPhraseTagGrouping()
		{
			if (_phrasePredictionButtonList == null || _phrasePredictionButtonList.Count == 0)
			{
				return;
			}
			foreach (var button in _phrasePredictionButtonList)
			{
				var existingGroup = FindPhraseTagGroup(button);
				if (existingGroup != null)
				{
					existingGroup.Add(button);
				}
				else
				{
					AddPhraseTagGroup(button);
				}
			}			
		}
		
		private void AddPhraseTagGroup(Button button)
		{
			List<Button> newGroup = new List<Button>(1);
			newGroup.Add(button);
			_phraseTagGroupingList.Add(newGroup);
		}
		
		private List<Button> FindPhraseTagGroup(Button button)
		{
			foreach (List<Button> group in _phraseTagGroupingList)
			{
				if (group.Count > 0 && SameTags(button, group[0]))
				{
					return group;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Tag lists match when they have the same count and each tag of the first is found in the
		/// second. A null list matches only another null list.
		/// </summary>
		private bool SameTags(Button button1, Button button2)
		{
			if (button1.PredictionTags == null || button2.PredictionTags == null)
			{
				return (button1.PredictionTags == button2.PredictionTags);
			}
			if (button1.PredictionTags.Count != button2.PredictionTags.Count)
			{
				return false;
			}
			foreach (string button1Tag in button1.PredictionTags)
			{
				bool matchingTag = false;
				foreach (string button2Tag in button2.PredictionTags)
				{
					if (button1Tag == button2Tag)
					{
						matchingTag = true;
						break;
					}
				}
				if (!matchingTag)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// A disabled or invisible atom hides its whole subtree. A button that is not a Group is a
		/// leaf, so only Group buttons are searched for nested buttons.
		/// </summary>
		private void RecurForButtons(Atom atom)
		{
			if (!atom.Enabled || !atom.Visible)
				return;
			
			Button b = atom as Button;
			if (b != null)
			{
				if (b.ButtonType == ButtonType.WordPredictor)
					AddToPredictors(b);
				if (b.ButtonType != ButtonType.Group)
					return;
			}

			if (atom.HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)atom).Children;
				for (int i = 0; i < children.Count; i++)
				{
					RecurForButtons(children[i]);
				}
			}		
		}
		
		/// <summary>
		/// Insertion sort: the new button goes before the first button it sorts ahead of, so ties
		/// keep insertion order.
		/// </summary>
		private void AddToPredictors(Button newButton)
		{
			int y = 0;
			bool buttonAdded = false;
			for (int i = 0; i < _predictionButtonList.Count; i++)
			{
				if (CompareButtonRects(newButton.BoundingBox, _predictionButtonList[i].BoundingBox) < 0)
				{
					_predictionButtonList.Insert(y,newButton);
					buttonAdded = true;
					break;
				}
				y++;
			}
			if (!buttonAdded)
			{
				_predictionButtonList.Add(newButton);
			}
		}
		

		
		// Buttons are sorted based on their screen rectangles.
		private static int CompareButtonRects(Rectangle r1, Rectangle r2)
		{
			// Rows within ButtonGraceY of each other count as one row and are then ordered by X. Y
			// values 100 and 102 differ by -2, so X decides, while 90 against 100 gives -1.
			int yDif = r1.Y - r2.Y;
			if (yDif < 0 && yDif < -ButtonGraceY)
			{
				return -1;
			}
			if (yDif > ButtonGraceY)
			{
				return 1;
			}
			return r1.X - r2.X;
		}
		
		
		/// <summary>
		/// Resets both word and phrase repeat records. ClearPreviousWords below resets only the
		/// word records.
		/// </summary>
		public void ClearPrevious()
		{
			if (_previousPredictionDictionary != null)
				_previousPredictionDictionary.Clear();
			if (_previousPhrasePredictionDictionary != null)
				_previousPhrasePredictionDictionary.Clear();
		}
		
		private void ClearPreviousWords()
		{
			if (_previousPredictionDictionary != null)
				_previousPredictionDictionary.Clear();
		}
		
		public async Task Predict(string originalContext, MpsMediaCacheManager mediaManager)
		{
			if (!DoPrediction || _predictionSuspended || 
			    ((_predictionButtonList == null || _predictionButtonList.Count == 0) &&
			    (_phrasePredictionButtonList == null || _phrasePredictionButtonList.Count == 0)))
			{
				ClearAllPredictors();
				return;
			}

			// Lowercased copy used for context comparison and label checks. The engine and the
			// stem still get the original text.
			string context = originalContext.ToLower();
			
			if (_predictionButtonList != null && _predictionButtonList.Count > 0)
			{

				// if app in prediction-lock mode, store context
				if (PredictOnlyOnce)
				{
					// When the new last word does not extend the old one, word records are reset.
					// When the whole text also no longer extends the old text, phrase records are
					// reset as well.
					if (IsDifferentContext(context))
					{
						if (IsDifferentPhraseContext(context))
						{
							ClearPrevious();
						}
						else
						{
							ClearPreviousWords();
						}
					}
					_lastContext = context;
				}

				var predictions = await PredictionEngine?.GetPredictionListAsync(originalContext);
				
				int index = 0;
				int firstUnfilled = -1;

				// index is shared across iterations, so each button takes the next engine label
				// that passes GetNextPrediction's checks.
				for (int i = 0; i < _predictionButtonList.Count; ++i)
				{
					string label;
					if (!GetNextPrediction(predictions, context, ref index, out label))
					{
						firstUnfilled = i;
						break;
					}

					SymbolReference symRef = null;
					if (DoSymbolPrediction)
					{
						symRef = LWDataManager.GetBestSymbolRef(label, mediaManager);
					}
					_predictionButtonList[i].SetContent(symRef, label);
				}

				if (firstUnfilled >= 0)
				{
					// Fill the remaining buttons with lexicon completions of the last word
					List<Parteme> partemes = null;
					int partemeIndex = -1;
					// The stem is the text after the last space or tab, with the user's case. Text
					// ending in a space gives an empty stem, so no completions are found and the
					// remaining buttons are blanked.
					string stem = originalContext;
					if (!string.IsNullOrEmpty(originalContext))
					{
						int idx = originalContext.LastIndexOfAny(new char[]{' ','\t'});
						stem = idx < 0 ? originalContext : originalContext.Substring(idx + 1);
						if (!string.IsNullOrEmpty(stem))
						{
							partemes = GetMatchingPartemeList(stem);
							if (partemes.Count > 0)
								partemeIndex = 0;
						}
					}
					int partemeCount = partemes?.Count ?? 0;

					for (int i = firstUnfilled; i < _predictionButtonList.Count; ++i)
					{
						if (partemeIndex < 0 || partemeIndex >= partemeCount)
						{
							_predictionButtonList[i].SetContent(null, null);
							continue;
						}

						// With stem "Hel" and lemma "hello", the word becomes "Hello".
						string word = partemes[partemeIndex++].Lemma;
						if (!string.IsNullOrEmpty(stem) && !word.StartsWith(stem))
						{
							// keep the case the user typed
							word = stem + word.Substring(stem.Length);
						}

						// The merged upper and lower case matches can hold the same word twice,
						// and an engine label may already be shown.
						bool alreadyShown = false;
						for (int n = 0; n < i; n++)
						{
							if (_predictionButtonList[n].Text == word)
							{
								alreadyShown = true;
								break;
							}
						}

						if (alreadyShown)
						{
							// Retries the same button with the next completion. The loop still
							// ends because partemeIndex advances each time.
							--i;
						}
						else
						{
							if (PredictOnlyOnce)
							{
								_previousPredictionDictionary.Add(word.ToLower(), 0);
							}
							SymbolReference symRef = null;
							if (DoSymbolPrediction)
							{
								symRef = LWDataManager.GetBestSymbolRef(word, null);
							}
							_predictionButtonList[i].SetContent(symRef, word);
						}
					}
				}
			}
		}
		
		private void ClearAllPredictors()
		{
			if (_predictionButtonList != null)
			{
				for (int i = 0; i < _predictionButtonList.Count; ++i)
				{
					_predictionButtonList[i].SetContent(null, null);
				}
			}
			if (_phrasePredictionButtonList != null)
			{
				for (int i = 0; i < _phrasePredictionButtonList.Count; ++i)
				{
					_phrasePredictionButtonList[i].SetContent(null, null);
				}
			}
		}
		
		
		/// <summary>
		/// Collects completions of the stem from the active lexicon in both cases, keeps only real
		/// words longer than the stem, and sorts them by frequency, highest first, then shorter
		/// first.
		/// </summary>
		private List<Parteme> GetMatchingPartemeList(string fullStem)
		{
			List<Parteme> matchingPartemeList = new List<Parteme>();
			
			int idx = fullStem.LastIndexOfAny(new char[]{' ','\t'});
			string stem;
			if (idx < 0)
			{
				stem = fullStem;
			}
			else
			{
				stem = fullStem.Substring(idx+1);
			}
			if (stem.Length < 1 || LWDataManager.ActiveLemmaBoss == null)
				return matchingPartemeList;
			
			// catch the "inexact" matches since we're not dealing with complete
			// words, but only the beginnings of words:
			matchingPartemeList = LWDataManager.ActiveLemmaBoss.GetInexactPartemeListFromStem(stem);
			// Also get matches for the stem's other cases, eg, "Alz1" stem should also check for "alz1"
			// and vice versa.  We just merge in the matches found for stem's other case:
			string otherCaseStem;
			// An upper-case first letter adds lower-case matches ("Alz" adds "alz"). Otherwise the
			// title-case form is added ("alz" adds "Alz").
			if (char.IsUpper(stem[0]))
			{
				otherCaseStem = stem.ToLower();
				matchingPartemeList = AddOtherCaseMatches(matchingPartemeList, otherCaseStem);
			}
			else
			{
				otherCaseStem = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(stem);
				matchingPartemeList = AddOtherCaseMatches(matchingPartemeList, otherCaseStem);
			}
			
			List<Parteme> validPartemes = new List<Parteme>();

			
			foreach (Parteme p in matchingPartemeList)
			{
				// check length too -- no need to include lexemes that are the same
				// as the stem -- the user already knows how to spell those words
				if (p.Lemma.Length > stem.Length)
				{
					if (PredictOnlyOnce && _previousPredictionDictionary.ContainsKey(p.Lemma.ToLower()))
						continue;
					if (p.POS == PartOfSpeech.Punctuation || p.POS == PartOfSpeech.Emoticon ||
					    p.POS == PartOfSpeech.Symbol ||
					    ContainsWhitespace(p.Lemma))
					{
						continue;
					}
					validPartemes.Add(p);
				}
			}
			
			validPartemes.Sort
			(
				delegate(Parteme x, Parteme y)
				{
					int result = y.Frequency.CompareTo(x.Frequency);
					if (result != 0) 
						return result;
					
					return x.Lemma.Length.CompareTo(y.Lemma.Length);
				}
			);
			
			return validPartemes;
		}

		/// <summary>
		/// An empty first list is replaced by the other-case list. Otherwise the other-case matches
		/// are appended, so duplicates are possible.
		/// </summary>
		private List<Parteme> AddOtherCaseMatches(List<Parteme> matchingPartemeList, string newStem)
		{
			List<Parteme> otherCasePartemeList = LWDataManager.ActiveLemmaBoss.GetInexactPartemeListFromStem(newStem);
			
			if (otherCasePartemeList.Count > 0)
			{
				if (matchingPartemeList == null || matchingPartemeList.Count == 0)
				    matchingPartemeList = otherCasePartemeList;
				else
				{
				    if (otherCasePartemeList != null && otherCasePartemeList.Count > 0)
						matchingPartemeList.AddRange(otherCasePartemeList);
				}
			}
			return matchingPartemeList;
		}

		/// <summary>
		/// Compares only the trailing words. Typing "hel" after "he" is the same context, while
		/// "cat" after "he", or an empty last word, starts a new one.
		/// </summary>
		private bool IsDifferentContext(string newContext)
		{
			
			string word1 = GetLastWord(newContext);
			string word2 = GetLastWord(_lastContext);
			
			if (word1.Length == 0)
				return true;
			if (word2.Length == 0)
				return false;

			return word1.StartsWith(word2) == false;
		}
		
		#region Phrase Context Methods
		
		private bool IsDifferentPhraseContext(string newContext)
		{
			if (newContext.Length == 0)
				return true;
			if (_lastContext.Length == 0)
				return false;

			return newContext.StartsWith(_lastContext) == false;
		}
		#endregion
		
		/// <summary>
		/// Returns the trailing run of word characters. "hello wor" gives "wor", and "hello " gives
		/// an empty string.
		/// </summary>
		private static string GetLastWord(string context)
		{
			if (context == null)
				return string.Empty;
			int i = context.Length-1;
			for (; i >= 0; i--)
			{
				if (!LWDataManager.IsWordCharacter(context[i]))
					break;
			}
			i++; // # of chars to leave = index of first (thus incorrect) char to chop off

			if (i == context.Length)
				return string.Empty;
	
			return context.Substring(i);
		}

		//------------------------------------------------------------------------------------------
		private bool GetNextPrediction(IReadOnlyList<string> predictionList, string context, ref int index, out string label)
		{
			if (predictionList == null)
			{
				label = null;
				return false;
			}
			
			while (index < predictionList.Count)
			{
				label = predictionList[index++];
				string label2 = label.ToLower();
				
				// A label that the context already ends with is skipped only when there is
				// a single prediction button.
				if (!context.EndsWith(label2,true,CultureInfo.CurrentCulture) ||  _predictionButtonList.Count != 1)
				{
					if (PredictOnlyOnce == false)
					{
						return true;
					}
					
					// Don't predict the same word twice in the current context.
					if (_previousPredictionDictionary.ContainsKey(label2) == false)
					{   // Good - not yet predicted, so go ahead and predict it!!!
						_previousPredictionDictionary.Add(label2, 0);
						
				 		return true;
					}
					// The label was already predicted, so continue searching for a new prediction to use.
				}
			}
			label = null;
			return false;
		}

		//------------------------------------------------------------------------------------------
		private static bool ContainsWhitespace(string s)
		{
			for (int i = 0; i < s.Length; ++i)
			{
				if (char.IsWhiteSpace(s[i]))
					return true;
			}
			return false;
		}
		
		internal void SuspendPrediction()
		{
			_predictionSuspended = true;
		}
		
		internal void ResumePrediction()
		{
			_predictionSuspended = false;
		}
		
	}
}
