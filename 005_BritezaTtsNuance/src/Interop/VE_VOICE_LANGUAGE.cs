/*
 * Maps the engine's three-letter language codes to .NET culture names, with one static property
 * per language. Each property initializer calls Get on the singleton, which records the pair in a
 * case-insensitive dictionary and returns the culture name. Loading the type therefore fills the
 * table that ToNetLanguage later searches. Several codes share one culture, for example Sichuanese
 * and Shanghainese both give zh, so the table cannot be read in reverse.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Tts.Nuance.Interop
{
	public class VE_VOICE_LANGUAGE
	{
		/// <summary>
		/// This must stay the first static initializer. Static fields are set in text order, and
		/// every language property below calls Instance.Get, which would throw
		/// NullReferenceException if Instance were still null.
		/// </summary>
		public static VE_VOICE_LANGUAGE Instance { get; }= new VE_VOICE_LANGUAGE();

		/// <summary>
		/// Filled only by Get during static initialization. Keys compare with OrdinalIgnoreCase, so
		/// enu and ENU find the same entry.
		/// </summary>
		private readonly Dictionary<string, string> _nuanceToNetLanguageMap;

		public static string Arabic { get; } = Instance.Get("ARW", () => "ar");

		public static string ArabicGulf { get; } = Instance.Get("ARG", () => "ar");

		public static string AmericanEnglish { get; } = Instance.Get("ENU", () => "en-US");

		public static string ArgentinianSpanish { get; } = Instance.Get("SPA", () => "es-AR");

		public static string AustralianEnglish { get; } = Instance.Get("ENA", () => "en-AU");

		public static string Basque { get; } = Instance.Get("BAE", () => "eu");

		public static string BelgianDutch { get; } = Instance.Get("DUB", () => "nl-BE");

		public static string Bengali { get; } = Instance.Get("BEI", () => "bn");

		public static string Bhojpuri { get; } = Instance.Get("BHI", () => "hi");

		public static string BrazilianPortuguese { get; } = Instance.Get("PTB", () => "pt-BR");

		public static string BritishEnglish { get; } = Instance.Get("ENG", () => "en-GB");

		public static string Bulgarian { get; } = Instance.Get("BGB", () => "bg-BG");

		public static string CanadianFrench { get; } = Instance.Get("FRC", () => "fr-CA");

		public static string Catalan { get; } = Instance.Get("CAE", () => "ca");

		public static string ChileanSpanish { get; } = Instance.Get("SPL", () => "es-CL");

		public static string ChineseMandarin { get; } = Instance.Get("MNC", () => "zh-CN");

		public static string ColumbianSpanish { get; } = Instance.Get("SPC", () => "es-CO");

		public static string Croation { get; } = Instance.Get("HRH", () => "hr");

		public static string Czech { get; } = Instance.Get("CZC", () => "cs");

		public static string Danish { get; } = Instance.Get("DAD", () => "da");

		public static string Dongbei { get; } = Instance.Get("DOC", () => "zh");

		public static string Dutch { get; } = Instance.Get("DUN", () => "nl");

		public static string Farsi { get; } = Instance.Get("FAI", () => "fa");

		public static string Finnish { get; } = Instance.Get("FIF", () => "fi");

		public static string French { get; } = Instance.Get("FRF", () => "fr");

		public static string Galician { get; } = Instance.Get("GLE", () => "gl");

		public static string German { get; } = Instance.Get("GED", () => "de");

		public static string Greek { get; } = Instance.Get("GRG", () => "el");

		public static string Hebrew { get; } = Instance.Get("HEI", () => "he");

		public static string Hindi { get; } = Instance.Get("HII", () => "hi");

		public static string HongKongCantonese { get; } = Instance.Get("CAH", () => "zh-HK");

		public static string Hungarian { get; } = Instance.Get("HUH", () => "hu");

		public static string IndianEnglish { get; } = Instance.Get("ENI", () => "en-IN");

		public static string IrishEnglish { get; } = Instance.Get("ENE", () => "en-IE");

		public static string Indonesian { get; } = Instance.Get("IDI", () => "id");

		public static string Italian { get; } = Instance.Get("ITI", () => "it");

		public static string Japanese { get; } = Instance.Get("JPJ", () => "ja");

		public static string Kannada { get; } = Instance.Get("KAI", () => "kn");

		public static string Korean { get; } = Instance.Get("KOK", () => "ko");

		public static string Malay { get; } = Instance.Get("MSM", () => "ms");

		public static string Marathi { get; } = Instance.Get("MAI", () => "mr");

		public static string MexicanSpanish { get; } = Instance.Get("SPM", () => "es-MX");

		public static string Norwegian { get; } = Instance.Get("NON", () => "nb-NO");

		public static string Polish { get; } = Instance.Get("PLP", () => "pl");

		public static string Portuguese { get; } = Instance.Get("PTP", () => "pt");

		public static string Romanian { get; } = Instance.Get("ROR", () => "ro");

		public static string Russian { get; } = Instance.Get("RUR", () => "ru");

		public static string Sichuanese { get; } = Instance.Get("SIC", () => "zh");

		public static string Shaanxi { get; } = Instance.Get("SXC", () => "zh");

		public static string Shanghainese { get; } = Instance.Get("SHC", () => "zh");

		public static string Slovak { get; } = Instance.Get("SKS", () => "sk");

		public static string ScottishEnglish { get; } = Instance.Get("ENS", () => "en");

		public static string SouthAfricanEnglish { get; } = Instance.Get("ENZ", () => "en-ZA");

		public static string Spanish { get; } = Instance.Get("SPE", () => "es");

		public static string Swedish { get; } = Instance.Get("SWS", () => "sv");

		public static string Tamil { get; } = Instance.Get("TAI", () => "ta");

		public static string TaiwaneseMandarin { get; } = Instance.Get("MNT", () => "zh-TW");

		public static string Telugu { get; } = Instance.Get("TEI", () => "te");

		public static string Thai { get; } = Instance.Get("THT", () => "th");

		public static string Turkish { get; } = Instance.Get("TRT", () => "tr");

		public static string Ukrainian { get; } = Instance.Get("UKU", () => "uk");

		public static string Valencian { get; } = Instance.Get("VAE", () => "ca-ES-valencia");

		public static string Vietnamese { get; } = Instance.Get("VIV", () => "vi");

		/// <summary>
		/// Reading Instance runs every static initializer first, so all the codes are in the table
		/// before this lookup. For example, ToNetLanguage("gEd") returns de. An unknown code
		/// returns an empty string, and a null code makes the dictionary throw
		/// ArgumentNullException.
		/// </summary>
		public string ToNetLanguage(string nuanceLanguage)
		{
			if (_nuanceToNetLanguageMap.TryGetValue(nuanceLanguage, out string value))
			{
				return value;
			}
			return "";
		}

		/// <summary>
		/// Private, so the only table is the one created through Instance; the dictionary exists
		/// before any Get call uses it.
		/// </summary>
		private VE_VOICE_LANGUAGE()
		{
			_nuanceToNetLanguageMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Adds a pair only when the code is missing, then returns the stored value, so a repeated
		/// code keeps its first culture and the factory runs only for new codes. With ENS missing,
		/// Get("ENS", () =&gt; "en") stores and returns en; a second call returns en without
		/// running its factory.
		/// </summary>
		private string Get(string nuanceLanguage, Func<string> netLanguageFunc)
		{
			if (!_nuanceToNetLanguageMap.TryGetValue(nuanceLanguage, out string value))
			{
				value = netLanguageFunc();
				// Add cannot hit a duplicate here, because TryGetValue has just found no entry for
				// this code.
				_nuanceToNetLanguageMap.Add(nuanceLanguage, value);
			}
			return value;
		}
	}
}
