using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.AseCore.Ast;
using PelteMex.AseActionCommon;

namespace PelteMex.AseAtom
{
    /// <summary>
    /// Every member is static and hidden from the action list except PlayWordRecordingOrSpeakWord
    /// with a part of speech, which carries a description key instead.
    /// </summary>
    [ActionAttr(
        null, //resource key of action name
        null, //resource key of action description
        null, //name of action icon
        ActionCategory.Dictionary //category of the action
        )]
    public class DictionaryActions
    {
        #region HasDefinition
        /// <summary>
        /// Checks whether a definition exists for a word.
        /// </summary>
        /// <param name="word">The word to check.</param>
        /// <returns>Always false; no dictionary is available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static bool HasDefinition([ActionParam("HasDefinition1_word_desc")] string word)
        {
            // A fixed answer, so scripts that check before fetching a definition never go on to
            // fetch one.
            return false;
        }

        /// <summary>
        /// Checks whether a definition exists for a word from a source.
        /// </summary>
        /// <param name="word">The word to check.</param>
        /// <param name="source">The source to check.</param>
        /// <returns>Always false; no dictionary is available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static bool HasDefinition(
            [ActionParam("HasDefinition2_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "HasDefinition2_source_desc")] HeritageSourceEnum source
            )
        {
            return false;
        }

        /// <summary>
        /// Checks whether a definition exists for a word from a source and part of speech.
        /// </summary>
        /// <param name="word">The word to check.</param>
        /// <param name="source">The source to check.</param>
        /// <param name="partOfSpeech">The part of speech to check for.</param>
        /// <returns>Always false; no dictionary is available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static bool HasDefinition(
            [ActionParam("HasDefinition3_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "HasDefinition3_source_desc")] HeritageSourceEnum source,
            [ActionParam(ActionParamType.Enum, "HasDefinition3_partOfSpeech_desc")] HeritagePOSEnum partOfSpeech)
        {
            return false;
        }
        #endregion

        #region GetBestDefinition
        /// <summary>
        /// Gets the best definition for a word.
        /// </summary>
        /// <param name="word">The word to get</param>
        /// <returns>Always an empty string; no dictionary is available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static string GetBestDefinition([ActionParam("GetBestDefinition1_word_desc")] string word)
        {
            // Callers get an empty string, not null, so they can use the result without a null
            // check.
            return string.Empty;
        }

        /// <summary>
        /// Gets the best definition for a word from a source.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <param name="source">The source to get.</param>
        /// <returns>Always an empty string; no dictionary is available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static string GetBestDefinition(
            [ActionParam("GetBestDefinition2_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "GetBestDefinition2_source_desc")] HeritageSourceEnum source)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the best definition for a word from a source with part of speech.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <param name="source">The source to get from.</param>
        /// <param name="partOfSpeech">The part of speech to sort by.</param>
        /// <returns>Always an empty string; no dictionary is available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static string GetBestDefinition(
            [ActionParam("GetBestDefinition3_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "GetBestDefinition3_source_desc")] HeritageSourceEnum source,
            [ActionParam(ActionParamType.Enum, "GetBestDefinition3_partOfSpeech_desc")] HeritagePOSEnum partOfSpeech)
        {
            return string.Empty;
        }
        #endregion

        #region GetDefinitions
        /// <summary>
        /// Gets all definitions for a word.
        /// </summary>
        /// <param name="word">The word to get</param>
        /// <returns>The definitions for the word.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static AseTableVar GetDefinitions([ActionParam("GetDefinitions1_word_desc")] string word)
        {
            // Defaults to the default source and any part of speech, so all three overloads share
            // one body and return the same empty two-column table.
            return GetDefinitions(word, HeritageSourceEnum.Default, HeritagePOSEnum.Any);
        }

        /// <summary>
        /// Gets all definitions for a word from a source.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <param name="source">The source to get.</param>
        /// <returns>The definitions for the word from the defined source.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static AseTableVar GetDefinitions(
            [ActionParam("GetDefinitions2_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "GetDefinitions2_source_desc")] HeritageSourceEnum source)
        {
            // Any part of speech, so only the source narrows the lookup.
            return GetDefinitions(word, source, HeritagePOSEnum.Any);
        }

        /// <summary>
        /// Gets all defintions for a word from a source with a part of speech.
        /// </summary>
        /// <param name="word">The word to get.</param>
        /// <param name="source">The source to get from.</param>
        /// <param name="partOfSpeech">The part of speech to sort by.</param>
        /// <returns>The definitions for the word.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static AseTableVar GetDefinitions(
            [ActionParam("GetDefinitions3_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "GetDefinitions3_source_desc")] HeritageSourceEnum source,
            [ActionParam(ActionParamType.Enum, "GetDefinitions3_partOfSpeech_desc")] HeritagePOSEnum partOfSpeech)
        {
            // The list is always empty here, so the loop below never runs and the result is a
            // table with the two columns and no rows.
            List<string[]> definitions = new List<string[]>();

            AseTableVar result = new AseTableVar();
            // Column names are what script callers read back by name, so renaming them changes the
            // table's visible shape.
            result.AddColumn("definition");
            result.AddColumn("part of speech");
            // Rows are assumed to be a header row first, then records of at least two fields:
            // definition, then part of speech.
            foreach (string[] records in definitions)
            {
                //Skip the header row.
                if (records != definitions[0])
                {
                    // Only the first two fields of a record are kept; a record shorter than two
                    // fields would throw IndexOutOfRangeException.
                    List<string> r = new List<string>(2);
                    r.Add(records[0]);
                    r.Add(records[1]);
                    // The row key is null, so rows are stored by position only.
                    result.AddRow(null, r);
                }
            }
            return result;
        }
        #endregion

        #region ShowDefinitions
        /// <summary>
        /// Displays all definitions of the given word .
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <param name="word">The word to get and play.</param>
        [ActionAttr(ActionFlags.Hidden)]
        public static void ShowDefinitions(
            AtomContext context,
            [ActionParam("ShowDefinitions1_word_desc")] string word)
        {
        }

        /// <summary>
        /// Displays all definitions of the given word from the defined source.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <param name="word">The word to display.</param>
        /// <param name="source">The source to get.</param>
        [ActionAttr(ActionFlags.Hidden)]
        public static void ShowDefinitions(AtomContext context,
            [ActionParam("ShowDefinitions2_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "ShowDefinitions2_source_desc")] HeritageSourceEnum source)
        {
        }

        /// <summary>
        /// Displays all definitions of the given word from the defined source and 
        ///  with the given part of speech.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <param name="word">The word to display.</param>
        /// <param name="source">The source to play the word from.</param>
        /// <param name="partOfSpeech">The part of speech of the word to check for.</param>
        [ActionAttr(ActionFlags.Hidden)]
        public static void ShowDefinitions(AtomContext context,
            [ActionParam("ShowDefinitions3_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "ShowDefinitions3_source_desc")] HeritageSourceEnum source,
            [ActionParam(ActionParamType.Enum, "ShowDefinitions3_partOfSpeech_desc")] HeritagePOSEnum partOfSpeech)
        {
        }
        #endregion

        #region PlayWordRecording
        /// <summary>
        /// Plays the word recording for the specific word.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <param name="word">The word to get and play.</param>
        [ActionAttr(ActionFlags.Hidden)]
        public static void PlayWordRecording(AtomContext context,
            [ActionParam("PlayWordRecording1_word_desc")] string word)
        {
        }

        /// <summary>
        /// Plays the word recording for the specific word with the given
        /// part of speech.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <param name="word">The word to get and play.</param>
        /// <param name="partOfSpeech">The part of speech of the word to play.</param>
        [ActionAttr(ActionFlags.Hidden)]
        public static void PlayWordRecording(AtomContext context,
                [ActionParam("PlayWordRecording2_word_desc")] string word,
                [ActionParam(ActionParamType.Enum, "PlayWordRecording2_partOfSpeech_desc")] HeritagePOSEnum partOfSpeech)
        {
        }
        #endregion

        #region PlayWordRecordingOrSpeakWord

        /// <summary>
        /// Plays the word recording for the specific word (if one exists).  Otherwise, speaks the word
        /// using the configured voice.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <param name="word">The word to get and play, or to speak using TTS if no recording exists.</param>
        [ActionAttr(ActionFlags.Hidden)]
        public static void PlayWordRecordingOrSpeakWord(AtomContext context,
            [ActionParam("PlayWordRecordingOrSpeakWord1_word_desc")] string word)
        {
        }

        /// <summary>
        /// Plays the word recording for the specific word with the particular part of speech (if a
        /// recording exists for this word/part of speech combination).  Otherwise, speaks the word
        /// using the configured voice.
        /// </summary>
        /// <param name="context">The action context.</param>
        /// <param name="word">The word to get and play, or to speak using TTS if no recording exists.</param>
        /// <param name="partOfSpeech">The part of speech to play the word from.</param>
        [ActionAttr(null, "PlayWordRecordingOrSpeakWord2_DescriptionKey")]
        public static void PlayWordRecordingOrSpeakWord(AtomContext context,
             [ActionParam("PlayWordRecordingOrSpeakWord2_word_desc")] string word,
             [ActionParam(ActionParamType.Enum, "PlayWordRecordingOrSpeakWord2_partOfSpeech_desc")] HeritagePOSEnum partOfSpeech)
        {
        }
        #endregion

        #region HasWordRecording
        /// <summary>
        /// Checks whether a word recording exists for a word.
        /// </summary>
        /// <param name="word">The word to check.</param>
        /// <returns>Always false; no recordings are available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static bool HasWordRecording([ActionParam("HasWordRecording1_word_desc")] string word)
        {
            // A fixed answer, so scripts that check for a recording before playing one always take
            // the no-recording path.
            return false;
        }

        /// <summary>
        /// Checks whether a word recording exists for a word that has the corresponding part of speech.
        /// </summary>
        /// <param name="word">The word to check.</param>
        /// <param name="partOfSpeech">The part of speech.</param>
        /// <returns>Always false; no recordings are available.</returns>
        [ActionAttr(ActionFlags.Hidden)]
        public static bool HasWordRecording(
            [ActionParam("HasWordRecording2_word_desc")] string word,
            [ActionParam(ActionParamType.Enum, "HasWordRecording2_partOfSpeech_desc")] HeritagePOSEnum partOfSpeech)
        {
            return false;
        }
        #endregion
    }
}
