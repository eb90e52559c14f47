namespace Briteza.Prediction.SwiftKey.Interop
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A mapping from TDP-supported languages to the list of supported SwiftKey languages.
    /// This should be encapsulated within the <see cref="SwiftKeyPredictorFactory"/>.
    /// </summary>
    internal class SwiftKeyResourceMap
    {
        /// <summary>
        /// Gets the supported languages, which are conformed to ISO 639-1.
        /// </summary>
        private static HashSet<string> SupportedLanguagesHashSet { get; set; }
            = new HashSet<string>
            {
                "af_ZA",
                "ar_SA",
                "az_AZ",
                "bg_BG",
                "bs_BA",
                "ca_ES",
                "cs_CZ",
                "da_DK",
                "de_DE",
                "el_GR",
                "en_AU",
                "en_CA",
                "en_GB",
                "en_US",
                "es_ES",
                "es_LA",
                "es_MX",
                "es_US",
                "et_EE",
                "eu_ES",
                "fa_IR",
                "fi_FI",
                "fr_CA",
                "fr_FR",
                "ga_IE",
                "gl_ES",
                "he_IL",
                "hg_IN",
                "hi_IN",
                "hr_HR",
                "hu_HU",
                "hy_AM",
                "id_ID",
                "is_IS",
                "it_IT",
                "ja_JP",
                "jv_ID",
                "ka_GE",
                "kk_KZ",
                "ko_KR",
                "lt_LT",
                "lv_LV",
                "mk_MK",
                "ms_MY",
                "nb_NO",
                "nl_NL",
                "pl_PL",
                "pt_BR",
                "pt_PT",
                "ro_RO",
                "ru_RU",
                "sk_SK",
                "sl_SI",
                "sq_AL",
                "sr_RS",
                "su_ID",
                "sv_SE",
                "th_TH",
                "tl_PH",
                "tr_TR",
                "uk_UA",
                "ur_PK",
                "vi_VN",
                "zh_CN"
            };

        /// <summary>
        /// Gets the map that takes language code to SwiftKey culture-specified code.
        /// </summary>
        private static IReadOnlyDictionary<string, string> CultureInvariantMap { get; set; } =
            new Dictionary<string, string>
            {
                { "af", "af_ZA" },
                { "ar", "ar_SA" },
                { "az", "az_AZ" },
                { "bg", "bg_BG" },
                { "bs", "bs_BA" },
                { "ca", "ca_ES" },
                { "cs", "cs_CZ" },
                { "da", "da_DK" },
                { "de", "de_DE" },
                { "el", "el_GR" },
                { "en", "en_US" },
                { "es", "es_LA" },
                { "et", "et_EE" },
                { "eu", "eu_ES" },
                { "fa", "fa_IR" },
                { "fi", "fi_FI" },
                { "fr", "fr_FR" },
                { "ga", "ga_IE" },
                { "gl", "gl_ES" },
                { "he", "he_IL" },
                { "hg", "hg_IN" },
                { "hi", "hi_IN" },
                { "hr", "hr_HR" },
                { "hu", "hu_HU" },
                { "hy", "hy_AM" },
                { "id", "id_ID" },
                { "is", "is_IS" },
                { "it", "it_IT" },
                { "ja", "ja_JP" },
                { "jv", "jv_ID" },
                { "ka", "ka_GE" },
                { "kk", "kk_KZ" },
                { "ko", "ko_KR" },
                { "lt", "lt_LT" },
                { "lv", "lv_LV" },
                { "mk", "mk_MK" },
                { "ms", "ms_MY" },
                { "nb", "nb_NO" },
                { "no", "nb_NO" },
                { "nl", "nl_NL" },
                { "pl", "pl_PL" },
                { "pt", "pt_BR" },
                { "ro", "ro_RO" },
                { "ru", "ru_RU" },
                { "sk", "sk_SK" },
                { "sl", "sl_SI" },
                { "sq", "sq_AL" },
                { "sr", "sr_RS" },
                { "su", "su_ID" },
                { "sv", "sv_SE" },
                { "th", "th_TH" },
                { "tl", "tl_PH" },
                { "tr", "tr_TR" },
                { "uk", "uk_UA" },
                { "ur", "ur_PK" },
                { "vi", "vi_VN" },
            };

        /// <summary>
        /// Get the supported language, first dispatching to see if we have an exact match with a culture included.  If the match
        /// fails, shear the language information  from the request and look for a single language match.
        /// </summary>
        /// <param name="requestedLanguage">A language string, like en-US or en_US.</param>
        /// <returns>Null if no match exists, or an appropriate SwiftKey language identifier.</returns>
        public static string GetSupportedLanguage(string requestedLanguage)
        {
            // A null input throws here, because ConformToIso calls Replace on it without a null
            // check. Example: "EN-gb" becomes "en_GB", which is an exact match.
            string language = ConformToIso(requestedLanguage);
            if (SupportedLanguagesHashSet.Contains(language))
            {
                return language;
            }

            // This takes the text before the first underscore. For "fr_BE" that is "fr".
            string languageOnly = language.Split('_').First();
            // The supported set holds only cultured codes, so a bare language code like "fr" never
            // matches here. Lookup falls through to the map.
            if (SupportedLanguagesHashSet.Contains(languageOnly))
            {
                return languageOnly;
            }

            // This maps a bare language code to a default culture. Examples: "fr" gives "fr_FR",
            // "es" gives "es_LA", and "no" gives "nb_NO".
            if (CultureInvariantMap.TryGetValue(languageOnly, out string culturedLanguage))
            {
                return culturedLanguage;
            }

            // A null return means no match. Bare codes that are not in the map, such as "zh", end
            // up here.
            return null;
        }

        /// <summary>
        /// Ensures that a language string is conformed to the ISO 639-1 convention, separated by underscors.
        /// </summary>
        /// <param name="language">The language string.</param>
        /// <returns>The conformed language string.</returns>
        private static string ConformToIso(string language)
        {
            // Hyphens and underscores are treated the same way. Example: "zh-Hans-CN" splits into
            // three pieces.
            string[] pieces = language.Replace("-", "_").Split('_');
            string firstPart = pieces[0].ToLowerInvariant();
            // A region is kept only when there are exactly two pieces. With three or more pieces,
            // only the lowercased language is returned, so "zh-Hans-CN" becomes "zh".
            string lastPart = pieces.Length == 2 ? pieces[1].ToUpperInvariant() : null;

            return lastPart != null ? firstPart + "_" + lastPart : firstPart;
        }
    }
}
