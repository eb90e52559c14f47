/*
 * Holds a fixed table of English sounds, each row naming one phoneme in several transcription
 * schemes, with spelling hints and example words. The static constructor of PhonemeBoss fills
 * PhonemeList once, before any PhonemeBoss member is first used, by calling addPhoneme for each
 * row. addPhoneme accepts sixteen columns but builds a Phoneme from ten of them. IsValidBPA
 * answers lookups by scanning that list. The single-character BPA codes, such as C for the church
 * sound and j for the judge sound, are the same characters that Phonology's inflection and
 * vowel/consonant switches test.
 */
using System.Collections.Generic;

namespace Brevity
{
    /// <summary>
    /// One row of the phoneme table, with every field a plain string. When a row is built from the
    /// table below, no field is null, since every argument there is a string literal.
    /// </summary>
    public class Phoneme
    {
        /// <summary>
        /// PhonemeBoss.IsValidBPA matches input against this field only. Several rows share a value
        /// here: ɑ, ə and w each appear twice.
        /// </summary>
        public string TextBPA { get; set; }

        public string TextLessonPix { get; set; }

        /// <summary>
        /// Arpabet-style code as used by the CMU pronouncing dictionary, such as AE, or a two-part
        /// form like EH R for the r-coloured vowels.
        /// </summary>
        public string TextCMU { get; set; }

        /// <summary>
        /// Filled from addPhoneme's fifth column, celexPhoneme. The fourth column, sampaPhoneme, is
        /// received but not stored.
        /// </summary>
        public string TextCelex { get; set; }

        /// <summary>
        /// Filled from the eighth table column. In some rows it differs from TextIPA2, for example
        /// ɑː here against ɑ there for the father vowel.
        /// </summary>
        public string TextIPA1 { get; set; }

        public string TextIPA2 { get; set; }

        // This attribute sets what kind of letters map into this sound (in BPA)
        public string SpelledBPA { get; set; }

        // This attribute has an English word that contains this sound
        public string ExampleCMU { get; set; }

        // This attribute has English words that contain this sound
        public string ExampleHeritage { get; set; }

        // This attribute has English words that contain this sound
        public string ExampleIPA1 { get; set; }

        // Constructor for static list PhonemeList below
        public Phoneme(string bpaPhoneme, string lessonPixPhoneme, string cmuPhoneme, string celexPhoneme, string ipa1Phoneme, string ipa2Phoneme, string bpaSpelled, string cmuExample, string heritageExample, string ipa1Example)
        {
            // Stores the arguments as given, with no checks. The argument order differs from
            // addPhoneme's, so a new column has to be threaded through both signatures.
            TextBPA = bpaPhoneme;
            TextLessonPix = lessonPixPhoneme;
            TextCMU = cmuPhoneme;
            TextCelex = celexPhoneme;
            TextIPA1 = ipa1Phoneme;
            TextIPA2 = ipa2Phoneme;
            SpelledBPA = bpaSpelled;
            ExampleCMU = cmuExample;
            ExampleHeritage = heritageExample;
            ExampleIPA1 = ipa1Example;
        }
    }

//*************************************************************************

    // A static class containing the PhonemeList, which contains the English phonemes for several pronunciation systems,
    // such as CELEX, CMU, IPA and BPA
    public static class PhonemeBoss
    {
        /// <summary>
        /// The setter is public, and IsValidBPA reads this list directly on each call, so replacing
        /// or changing the list changes what it accepts.
        /// </summary>
        public static List<Phoneme> PhonemeList { get; set; }

        /// <summary>
        /// Each row below supplies sixteen columns in addPhoneme's parameter order: BPA, LessonPix,
        /// CMU, SAMPA, CELEX, Moby, Heritage, IPA1, IPA2, Heritage spelling, BPA spelling, then
        /// five example columns.
        /// </summary>
        static PhonemeBoss()
        {
            // Must exist before the first addPhoneme call below, because addPhoneme appends to
            // this list.
            PhonemeList = new List<Phoneme>();

            // Full Vowels - Usually Strong
            addPhoneme("ɑ", "ɑ", "AA", "A", "Q", "A", "ɒ", "ɒ", "ɑ"                    , "o" , "o"  , "odd", "pot", "bob", "odd, hot, waffle", "pot, not, wasp");
            // A second row with BPA ɑ, for the father/palm vowel. IsValidBPA stops at the first
            // match, so this duplicate does not change its answer.
            addPhoneme("ɑ", "ɑ", ""  , "" , "" , "A", "ɑ", "ɑː", "ɑ"                   , "ah", "ah" , ""   , ""   , "far", "arm, father, aha", "father, palm");
            // Traced through addPhoneme, this row yields TextBPA æ, TextCMU AE, TextCelex {,
            // TextIPA1 æ, TextIPA2 æ, SpelledBPA a, ExampleCMU at, ExampleHeritage "apple, can,
            // hat" and ExampleIPA1 "pat, lad, cat, ran". The SAMPA {, Moby &, Heritage æ and
            // heritage spelling a are dropped, as are the pat and dab examples.
            addPhoneme("æ", "æ", "AE", "{", "{", "&", "æ", "æ" , "æ"                   , "a" , "a"  , "at" , "pat", "dab", "apple, can, hat", "pat, lad, cat, ran");
            addPhoneme("ʌ", "ʌ", "AH", "V", "V", "@", "ʌ", "ʌ" , "ʌ"                   , "uh", "uh" , "hut", "cut", "cup", "up, mother, mud", "cut, run, enough");
            addPhoneme("ə", "ə", ""  , "@", "@", "@", "ə", "ə" , "ə"                   , "uh", "uh" , ""   , "allow", "ado, system", "about, animal, problem, circus", "about, item, gallop, circus");
            // A second ə row, whose IPA1 is ɨ for the reduced vowel in words like rabbit. Its BPA
            // code is still ə.
            addPhoneme("ə", "ə", ""  , "" , "" , "" , "" , "ɨ" , "ə"                   , "" , "eye", ""   , ""   , ""   , "", "rabbit, edible, garbage");
            addPhoneme("ɔ", "ɔ", "AO", "O", "$", "O", "ɔ", "ɔː", "ɔ"                   , "aw", "aw" , "ought", "cause", "dog", "all, or, talk, lost, saw", "caught, paw");
            // Diphthongs get a single BPA character (W here, Y on the next row). A BPA
            // pronunciation can therefore be read one character per sound, which the per-character
            // switches in Phonology depend on.
            addPhoneme("W", "aʊ","AW", "aU","6", "AU","aʊ","aʊ", "aᴜ"                  , "ou", "ou" , "cow", "rouse", "how", "out, loud, how", "out, now");
            addPhoneme("Y", "aɪ","AY", "aI","2", "aI","aɪ","aɪ", "aɪ"                  , "ahy","eye", "hide", "rise", "ice", "I, ice, hide, deny", "item, pie, by, my");

            // Consonants
            addPhoneme("b", "b", "B" , "b", "b", "b", "b", "b" , "b"                    , "b", "b"   , "be" , "bin", "nab", "boy, baby, rob", "boy, baby, rob");
            addPhoneme("C", "tʃ","CH", "tS","J", "tS","tʃ","tʃ", "tʃ"                   , "ch","ch"  , "cheese", "chin", "ouch", "church, watching, nature, witch", "church");
            addPhoneme("d", "d", "D" , "d", "d", "d", "d", "d" , "d"                    , "d", "d"   , "dee", "din", "pod", "do, ladder, bed", "do, ladder, bed");
            addPhoneme("ð", "ð", "DH", "D", "D", "D", "ð", "ð" , "ð"                    , "th","thh" , "thee", "this", "the", "this, mother, breathe", "this, thy");
            addPhoneme("ɛ", "ɛ", "EH", "E", "E", "E", "ɛ", "ɛ" , "ɛ"                   , "e" , "e"  , "bed", "pet", "red", "ever, head, get", "let, head");
            addPhoneme("ɝ", "ɝ", "ER", "3`","3", "@r","ɜr","ɜ:r", "ɜr"                  , "ur", "ur" , "hurt", "furs", "burn", "early, bird, stirring", "urge, term, firm, word, heard, bird");
            addPhoneme("ɚ", "ɚ", ""  , "@`","" , "" , "ər", "ər", "ɚ"                  , "er", "er" , ""   , "corner", ""   , "teacher, afterward, murder", "butter, winner");
            addPhoneme("e", "eɪ","EY", "eI","1", "eI","eɪ","eɪ", "e"                   , "ey", "ay" , "ate", "raise", "day", "aid, hate, day", "pay, day");
            addPhoneme("f", "f", "F" , "f", "f", "f", "f", "f" , "f"                    , "f" , "f"  , "fee", "fin", "elf", "food, offer, safe", "food, offer, safe");
            addPhoneme("g", "g", "G" , "g", "g", "g", "g", "g" , "g"                    , "g" , "g"  , "green", "give", "fig", "get, bigger, dog", "game, tag, regal");
            addPhoneme("h", "h", "HH", "h", "h", "h", "h", "h" , "h"                    , "h" , "h"  , "he" , "hit", "had", "happy, ahead", "hat");
            addPhoneme("ɪ", "ɪ", "IH", "I", "I", "I", "ɪ", "ɪ" , "ɪ"                   , "i" , "i"  , "it" , "pit", "hid", "it, big, finishes", "pit, city");
            addPhoneme("i", "i", "IY", "i", "i", "i", "i", "iː", "i"                   , "ee", "ee" , "eat", "ease", "see", "eat, see, need", "bee, see");
            // BPA j is the judge sound. The yes sound uses y; see the y row below, whose LessonPix
            // column is j.
            addPhoneme("j", "dʒ","JH", "dZ","_", "dZ","dʒ","dʒ", "dʒ"                  , "j" , "j"  , "gee", "gin", "vegetable", "jump, budget, age", "judge");
            addPhoneme("k", "k", "K" , "k", "k", "k", "k", "k" , "k"                    , "k" , "k"  , "key", "kin", "act", "can, speaker, stick", "can, speaker, stick");
            addPhoneme("l", "l", "L" , "l", "l", "l", "l", "l" , "l"                    , "l" , "l"  , "lee", "long", "ail", "let, follow, still", "let, follow, still");
            addPhoneme("m", "m", "M" , "m", "m", "m", "m", "m" , "m"                    , "m" , "m"  , "me" , "mock", "aim", "make, summer, time", "make, summer, time");
            addPhoneme("n", "n", "N" , "n", "n", "n", "n", "n" , "n"                    , "n" , "n"  , "knee", "knock", "and", "no, dinner, thin", "no, dinner, thin");
            addPhoneme("ŋ", "ŋ", "NG", "N", "N", "N", "ŋ", "ŋ" , "ŋ"                   , "n" , "n"  , "ping", "thing", "bang", "singer, think, long", "thing");
            addPhoneme("o", "oʊ","OW", "o", "5", "oU","oʊ","oʊ", "o"                   , "oh", "oh" , "oat", "nose", "boat", "owe, road, below", "toe, no");
            addPhoneme("O", "ɔɪ","OY", "OI","4", "Oi","ɔɪ","ɔɪ", "ɔɪ"                  , "oi", "oi" , "toy", "noise", "oil", "oil, choice, toy", "noise, boy");
            addPhoneme("p", "p", "P" , "p", "p", "p", "p", "p" , "p"                    , "p" , "p"  , "pee", "pin", "imp", "put, apple, cup", "put, apple, cup");
            addPhoneme("r", "r", "R" , "r", "r", "r", "r", "r" , "r"                    , "r" , "r"  , "read", "wrong", "ire", "run, marry, far, store", "run, marry, far, store");
            addPhoneme("s", "s", "S" , "s", "s", "s", "s", "s" , "s"                    , "s" , "s"  , "sea", "sin", "sin", "sit, city, passing, face", "sit, city, passing, face");
            addPhoneme("ʃ", "ʃ", "SH", "S", "S", "S", "ʃ", "ʃ" , "ʃ"                   , "sh", "sh" , "she", "shin", "she", "she, station, push", "ship, dish, ration");
            addPhoneme("t", "t", "T" , "t", "t", "t", "t", "t" , "t"                    , "t" , "t"  , "tea", "tin", "tap", "top, better, cat", "top, better, cat");
            addPhoneme("θ", "θ", "TH", "T", "T", "T", "θ", "θ" , "θ"                   , "th","th"  , "theta", "thin", "bath", "thirsty, nothing, math", "thin, thigh, beneath");
            addPhoneme("U", "ʊ", "UH", "U", "U", "U", "ʊ", "ʊ" , "ᴜ"                   , "oo","uhh" , "hood", "put", "book", "good, book, put", "took, put");
            addPhoneme("u", "u", "UW", "u:","u", "u", "u", "uː", "u"                   , "oo","oo"  , "two", "lose", "too", "ooze, food, soup, sue", "boot, soon, through");
            addPhoneme("v", "v", "V" , "v", "v", "v", "v", "v" , "v"                    , "v" , "v"  , "vee", "vim", "average", "very, seven, love", "very, seven, love");
            addPhoneme("w", "w", "W" , "w", "w", "w", "w", "w" , "w"                    , "w" , "w"  , "we" , "wasp", "win", "wear, away", "wear, away");
            // A second w row, for the hw of where and which. Its BPA code is also w, so IsValidBPA
            // cannot tell it apart from the plain w row.
            addPhoneme("w", "w", ""  , "" , "" , "hw","ʰw","hw", "hw"                   , "hw", "wh", ""    , ""    , "white", "where, somewhat", "which");
            addPhoneme("y", "j", "Y" , "j", "j", "j", "y", "j" , "j"                    , "y" , "y"  , "yield", "yacht", "you", "yes, onion", "yes");
            addPhoneme("z", "z", "Z" , "z", "z", "z", "z", "z" , "z"                    , "z" , "z"  , "zee", "zing", "zoo", "zoo, easy, buzz", "zoo, easy, buzz");
            addPhoneme("ʒ", "ʒ", "ZH", "Z", "Z", "Z", "ʒ", "ʒ" , "ʒ"                   , "zh","zh"  , "seizure", "measure", "vision", "measure, vision, beige", "vision, pleasure");

            // r-Colored Vowels
            addPhoneme(""     , "ɑr"  , "AA R",    "A:",  "#",     "",    "", "ɑr",  "ɑr", ""  , "ar",  "", "stars","", "",                          "arm");
            // The r-coloured vowels have no BPA code of their own. Their CMU column holds a
            // two-part code such as EH R.
            addPhoneme(""     , "ɛr"  , "EH R",    "e@",  "8",  "(@)", "ɛər", "ɛər", "ɛr", "air", "air", "", "stairs", "air","air, careful, wear", "care, hair, there");
            addPhoneme(""     , "ir"  , "IH R",    "I@",  "7",     "", "ɪər", "ɪər", "ɪr", "eer", "eer", "", "fears", "","ear, hero, beer", "pier, near, here");
            addPhoneme(""     , "ʊr"  , "UH R",    "U@",  "9",     "",    "", "ʊər",  "ᴜr", ""  , "uhr", "", "cures", "", "", "tour");
            addPhoneme(""     , ""    , "AO R",    "",    "$",     "",    "", "ɔr",  "ɔr", ""  , "or",  "", "", "", "", "north, war");
            addPhoneme(""     , ""    , "",        "",    "",      "",    "", "ɔər", "or", ""  , "or",  "", "", "", "", "force, wore");

            // Odd Loaners
            addPhoneme(""     , ""    , "Y UW",    "",    "",      "",    "", "juː", "ju",  ""  , "yew", "", "", "","", "pupil");
        }

        // Simple static constructor method to add a phoneme into PhonemeList
        public static void addPhoneme(
            string bpaPhoneme
            , string lessonPixPhoneme
            , string cmuPhoneme
            , string sampaPhoneme
            , string celexPhoneme
            , string mobyPhoneme
            , string heritagePhoneme
            , string ipa1Phoneme
            , string ipa2Phoneme
            , string heritageSpelled
            , string bpaSpelled
            , string cmuExample
            , string sampaExample
            , string mobyExample
            , string heritageExample
            , string ipa1Example
        )

        {
            // Only ten of the sixteen parameters reach the Phoneme. sampaPhoneme, mobyPhoneme,
            // heritagePhoneme, heritageSpelled, sampaExample and mobyExample are accepted but not
            // stored. bpaSpelled, not heritageSpelled, becomes SpelledBPA.
            Phoneme newPhoneme = new Phoneme(bpaPhoneme, lessonPixPhoneme, cmuPhoneme, celexPhoneme, ipa1Phoneme, ipa2Phoneme, bpaSpelled, cmuExample, heritageExample, ipa1Example);
            // Rows are appended in call order, so the list follows the table above and IsValidBPA
            // scans in that order.
            PhonemeList.Add(newPhoneme);
        }

        // This is a static method for determining if a string is a valid BPA phone
        public static bool IsValidBPA(string phone)
        {
            // A linear scan with ordinal string equality that returns at the first matching row. A
            // null phone matches none of the table's rows. A two-character input like "aʊ" also
            // fails, because that diphthong is stored under W.
            foreach (Phoneme entry in PhonemeList)
            {
                if (phone == entry.TextBPA)
                {
                    return (true);
                }
            }
            return (false);
        }

        public static string GetBPAFromCMU(string phone)
        {
            return ("moose");
        }

        public static string GetBPAXFromCMU(string phones)
        {
            string[] pass1 = phones.Split(' ');
            for (int i = 0; i < pass1.Length; i++)
            {
                string ch = pass1[i];
                string em = " ";
                if (ch.EndsWith("0") == true)
                { em = "0"; }
                else if (ch.EndsWith("1") == true)
                { em = "1"; }
                else if (ch.EndsWith("2") == true)
                { em = "2"; }
                if (em != " ")
                {
                    ch = ch.Substring(0, ch.Length - 1);
                }
                GetBPAFromCMU(ch);
            }
            return ("Nope");
        }
    }
}
