/*
 * Supplies fixed weights for on-device word prediction and folds named signal values into one
 * score as a weighted sum.
 */
using System.Collections.Generic;

namespace PelteMex.Prediction;

/// <summary>
/// Default scoring weights for on-device word prediction.
/// </summary>
public class DefaultScoringProfile : IScoringProfile
{
    public double FrequencyWeight => 1.0;
    public double UserFrequencyWeight => 2.0;
    public double NgramWeight => 3.0;
    public double RecencyWeight => 0.5;
    public double ShortWordBonus => 0.3;
    public int MaxPreferredSyllables => 3;

    /// <summary>
    /// Only the keys frequency, user, ngram, recency and syllableBonus are read; a missing key adds
    /// nothing, other keys are ignored, and an empty dictionary scores 0. Example: frequency 2 and
    /// ngram 1 give 2*1.0 + 1*3.0 = 5.0.
    /// </summary>
    public double ComputeScore(IReadOnlyDictionary<string, double> signals)
    {
        double total = 0;
        if (signals.TryGetValue("frequency", out double freq))
        {
            total += freq * FrequencyWeight;
        }
        if (signals.TryGetValue("user", out double user))
        {
            total += user * UserFrequencyWeight;
        }
        if (signals.TryGetValue("ngram", out double ngram))
        {
            total += ngram * NgramWeight;
        }
        if (signals.TryGetValue("recency", out double recency))
        {
            total += recency * RecencyWeight;
        }
        if (signals.TryGetValue("syllableBonus", out double syllable))
        {
            total += syllable * ShortWordBonus;
        }
        return total;
    }
}
