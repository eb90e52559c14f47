/*
 * Holds the settings of a symbol search and compares two sets of settings field by field through
 * IEquatable.
 */
using System;

namespace BrevitySearch
{
	public class SymbolSearchPreferences : IEquatable<SymbolSearchPreferences>
	{
		public string LibraryInfo { get; set; }
		/// <summary>
		/// Starts as an empty string rather than null, and String.Equals treats null and empty as
		/// different, so setting it to null makes the object unequal to a fresh one.
		/// </summary>
		public string ExtraLibraryInfo { get; set; } = string.Empty;
		public bool IncludeExplicit { get; set; }
		public bool IncludeMature { get; set; }
		public string IsoLanguageName { get; set; }
		public string FormOrder { get; set; }
		public string GenderOrder { get; set; }
		public string SkinOrder { get; set; }
		public string AgeOrder { get; set; }

		/// <summary>
		/// The string fields compare ordinally and case-sensitively, and two nulls count as equal.
		/// </summary>
		public bool Equals(SymbolSearchPreferences other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return String.Equals(LibraryInfo, other.LibraryInfo) &&
					String.Equals(ExtraLibraryInfo, other.ExtraLibraryInfo) &&
					IncludeExplicit == other.IncludeExplicit &&
					IncludeMature == other.IncludeMature &&
					String.Equals(IsoLanguageName, other.IsoLanguageName) &&
					String.Equals(FormOrder, other.FormOrder) &&
					String.Equals(GenderOrder, other.GenderOrder) &&
					String.Equals(SkinOrder, other.SkinOrder) &&
					String.Equals(AgeOrder, other.AgeOrder);
		}
	}
}
