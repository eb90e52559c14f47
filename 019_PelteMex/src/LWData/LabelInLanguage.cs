/*
 * Pairs a language identifier with a label string; the constructor sets both, and the two
 * properties read or replace either one later without any checks.
 */
using Brevity;

namespace PelteMex.LWData
{
	public class LabelInLanguage
	{
		#region Data Members

		private LanguageID languageId;
		private string label;

		#endregion 

		#region Properties

		public LanguageID LangId
		{
			get { return languageId; }
			set { languageId = value; }
		}

		public string Label
		{
			get { return label; }
			set { label = value; }
		}

		#endregion 

		#region Constructors

		public LabelInLanguage(LanguageID langId, string lbl)
		{
			languageId = langId;
			label = lbl;
		}

		#endregion
	}
}
