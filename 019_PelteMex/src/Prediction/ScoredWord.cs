namespace PelteMex.Prediction
{
    /// <summary>
    /// A predicted word with its confidence score.
    /// Used by the word prediction pipeline to carry both the word and its
    /// confidence value from providers through sourcing to scoring.
    /// </summary>
    public readonly struct ScoredWord
    {
        /// <summary>
        /// The predicted word or phrase.
        /// </summary>
        public string Word { get; }

        /// <summary>
        /// Confidence score for ranking. Higher values indicate higher confidence.
        /// </summary>
        public double Score { get; }

        /// <summary>
        /// Optional provenance — names the source that contributed this
        /// candidate (e.g., "seed-bigram", "seed-trigram",
        /// "sentence-starter", "pos-transition", "pos-inflection").
        /// Null for sources that don't set it.
        ///
        /// Lets downstream ranking apply source-specific weights.
        /// </summary>
        public string Source { get; }

        /// <summary>
        /// The struct default has a null Word and score 0, so consumers should not assume Word is
        /// set.
        /// </summary>
        public ScoredWord(string word, double score, string source = null)
        {
            Word = word;
            Score = score;
            Source = source;
        }
    }
}
