namespace Brevity
{
    public class Morph
    {
        /// <summary>
        /// This is the inflection from Source-POS to Target-POS 
        /// </summary>
        public Inflection Inflection { get; set; }

        /// <summary>
        /// This is the affix that was used for the morph
        /// </summary>
        public Affix Affix { get; set; }

        /// <summary>
        /// This is the original word before the affix was  applied
        /// </summary>
        public string OriginalWord { get; set; }

        /// <summary>
        /// This is the word after the affix was  applied
        /// </summary>
        public string MorphedWord { get; set; }


        /// <summary>
        /// Arguments are stored as given, without checks, and the properties stay settable
        /// afterwards.
        /// </summary>
        public Morph(Inflection inflection, Affix affix, string originalWord, string morphedWord)
        {
            Inflection = inflection;
            Affix = affix;
            OriginalWord = originalWord;
            MorphedWord = morphedWord;
        }

        /// <summary>
        /// Prints "source &gt; target original &gt; morphed". This throws if Inflection is null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} > {1} {2} > {3}",
                Inflection.SourcePOS, Inflection.TargetPOS, OriginalWord, MorphedWord);
        }
    }
}
