using System;
using System.Collections.Generic;

namespace PelteMex.Prediction
{
    /// <summary>
    /// Represents the parsed prediction context for the word prediction pipeline.
    /// Separates the full sentence context from the current word prefix so
    /// providers can distinguish "what's the next word?" from "complete this prefix."
    /// </summary>
    public class PredictionContext
    {
        /// <summary>
        /// The full sentence text the user has typed so far.
        /// Empty string when no sentence context is available.
        /// </summary>
        public string SentenceContext { get; set; }

        /// <summary>
        /// The current partial word the user is typing.
        /// Empty means "predict the next word" (no prefix filtering).
        /// Non-empty means "complete this prefix."
        /// </summary>
        public string WordPrefix { get; set; }

        /// <summary>
        /// The locale for prediction (e.g., "en-US").
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// The words immediately preceding the current word prefix, normalized.
        /// Empty for sentence-start predictions. Populated by Parse from the
        /// sentence context.
        /// </summary>
        public IReadOnlyList<string> PreviousWords { get; set; }

        /// <summary>
        /// True when the user is expecting the next word (empty WordPrefix),
        /// false when there's a partial word to complete.
        /// </summary>
        public bool IsNextWord => string.IsNullOrEmpty(WordPrefix);

        /// <summary>
        /// Parses a prediction event into a PredictionContext.
        /// </summary>
        /// <param name="sentenceContext">The text typed so far.</param>
        /// <param name="wordContext">The current word prefix (empty if no word is being typed).</param>
        /// <param name="locale">The locale string from the event.</param>
        public static PredictionContext Parse(string sentenceContext, string wordContext, string locale)
        {
            PredictionContext ctx = new PredictionContext
            {
                SentenceContext = sentenceContext ?? string.Empty,
                WordPrefix = wordContext ?? string.Empty,
                Locale = locale ?? string.Empty
            };

            // Extract the last up-to-3 previous words from the sentence
            // context by walking backward from the end. The walk stops
            // after at most three words regardless of input length.
            var previousWords = new List<string>();
            if (!string.IsNullOrEmpty(sentenceContext))
            {
                // Trailing spaces are removed first, so a trailing space does not produce an empty
                // word.
                string text = sentenceContext.TrimEnd();

                // Strip the current partial word if it ends the text.
                if (!string.IsNullOrEmpty(wordContext) && text.EndsWith(wordContext))
                {
                    text = text.Substring(0, text.Length - wordContext.Length).TrimEnd();
                }

                int wordsFound = 0;
                while (wordsFound < 3 && !string.IsNullOrEmpty(text))
                {
                    int lastSpace = text.LastIndexOf(' ');
                    // Only spaces split words here; tabs and other whitespace stay inside a token
                    // until normalisation.
                    string word = WordNormalizer.Normalize(lastSpace < 0 ? text : text.Substring(lastSpace + 1));
                    // A token that normalises to null is dropped but still counts toward the
                    // three, so fewer than three words may come back.
                    if (word != null)
                    {
                        previousWords.Insert(0, word);
                    }
                    text = lastSpace < 0 ? string.Empty : text.Substring(0, lastSpace).TrimEnd();
                    wordsFound++;
                }
            }

            ctx.PreviousWords = previousWords;
            return ctx;
        }
    }
}
