using System;
using System.Text;
using Common.NetStandard.RubiconInterface;

namespace DataManager
{
	/// <summary>
	/// Checks and mends the names of records (file-like names that may not hold path or wildcard
	/// characters).
	/// </summary>
	public static class NameValidator
	{
		public enum Type
		{
			File,
			NoStartChars,
		}

		public enum NameTypes
		{
			File = Type.File,
		}

		// Characters that cannot stand in a record name: path separators, wildcards and the
		// other characters a file name may not hold.
		private static readonly char[] _invalidChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

		public static bool NameIsValid(Type type, string name)
		{
			return NameIsValid(type, name, null, out TranslatableString _);
		}

		public static bool NameIsValid(Type type, string name, string objName, out TranslatableString error)
		{
			error = null;
			if (string.IsNullOrWhiteSpace(name))
			{
				error = new TranslatableString("errors.nameBlank", "The " + (objName ?? "name") + " name cannot be blank.");
				return false;
			}
			if (type == Type.NoStartChars)
			{
				// Must start with a letter or digit.
				if (!char.IsLetterOrDigit(name[0]))
				{
					error = new TranslatableString("errors.nameStart", "The " + (objName ?? "name") + " name must start with a letter or digit.");
					return false;
				}
				return true;
			}
			foreach (char c in name)
			{
				if (char.IsControl(c) || Array.IndexOf(_invalidChars, c) >= 0)
				{
					error = new TranslatableString("errors.nameInvalid", "The " + (objName ?? "name") + " name cannot contain " + (char.IsControl(c) ? "control characters" : "'" + c + "'") + ".");
					return false;
				}
			}
			if (name == DataRecord.CURRENT_DIR_SINGLEDOT || name == DataRecord.PARENT_DIR_DOUBLEDOT)
			{
				error = new TranslatableString("errors.nameInvalid", "The " + (objName ?? "name") + " name is not valid.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces the characters a name may not hold with '_' and trims surrounding spaces.
		/// </summary>
		public static string FixupName(Type type, string name)
		{
			if (name == null)
				return null;
			var buffer = new StringBuilder(name.Length);
			foreach (char c in name)
				buffer.Append(char.IsControl(c) || Array.IndexOf(_invalidChars, c) >= 0 ? '_' : c);
			return buffer.ToString().Trim();
		}

		/// <summary>
		/// The name without a trailing number: "foo 2" and "foo-3" give "foo".
		/// </summary>
		public static string BaseName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			int end = name.Length;
			while (end > 0 && char.IsDigit(name[end - 1]))
				end--;
			if (end == name.Length || end == 0)
				return name;
			string baseName = name.Substring(0, end).TrimEnd(' ', '-');
			return baseName.Length > 0 ? baseName : name;
		}
	}
}
