/*
 * Pairs one Parteme with one Phonology, both set by the constructor and changeable afterwards.
 */
namespace Brevity
{
    public class PartemePhonologyPair
    {
        public Parteme Parteme { get; set; }
        public Phonology Phonology { get; set; }


        public PartemePhonologyPair(Parteme parteme, Phonology phonology)
        {
            this.Parteme = parteme;
            this.Phonology = phonology;
        }
    }
}
