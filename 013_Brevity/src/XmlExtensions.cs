using System;

namespace Brevity.XmlExtensions
{
	/// <summary>
	/// Helpers for reading XML documents by element name.
	/// </summary>
	public static class XmlNameExtensions
	{
		/// <summary>True when the element name equals xmlName, ignoring case.</summary>
		public static bool Is(this string name, string xmlName)
		{
			return string.Equals(name, xmlName, StringComparison.OrdinalIgnoreCase);
		}
	}
}
