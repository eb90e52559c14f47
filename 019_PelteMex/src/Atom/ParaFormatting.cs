/*
 * Holds a paragraph's line leading, paragraph leading, horizontal justification, indentation and
 * bullet character, and writes them as a `{:p ...}` markup tag. The bullet starts as
 * `TextContent.NoBulletChar`, which `HasBullet` treats as no bullet. Numbers are written with the
 * invariant culture. Example: Left, indent 0, line lead 1.5, para lead 2, no bullet gives `{:p
 * just=left indent=0 linelead=1.5 paralead=2}`.
 */
using System.Linq;
using System.Text;
using PelteMex.Core;
using System.Globalization;

namespace PelteMex.Atom
{
	/// <summary>
	/// The paragraph formatting of a given paragraph.
	/// </summary>
	public class ParaFormatting
	{
		public float LineLeading { get { return _lineLeading; } set { _lineLeading = value; } }
		public float ParaLeading { get { return _paraLeading; } set { _paraLeading = value; } }
		public HorizontalJust HorzJust { get { return _hJust; } set { _hJust = value; } }
		public float Indentation { get { return _indent; } set { _indent = value; } }
		public char BulletChar { get { return _bulletChar; } set { _bulletChar = value; } }
		/// <summary>
		/// True for any bullet character other than the `NoBulletChar` sentinel.
		/// </summary>
		public bool HasBullet { get { return !(_bulletChar == TextContent.NoBulletChar); } }

		public ParaFormatting(float lineLead, float paraLead, HorizontalJust hJust, float indent)
		{
			_lineLeading = lineLead;
			_paraLeading = paraLead;
			_hJust = hJust;
			_indent = indent;
			_bulletChar = TextContent.NoBulletChar;
		}

		/// <summary>
		/// Copies all five values, bullet included.
		/// </summary>
		public ParaFormatting(ParaFormatting otherOne)
		{
			_lineLeading = otherOne._lineLeading;
			_paraLeading = otherOne._paraLeading;
			_hJust = otherOne._hJust;
			_indent = otherOne._indent;
			this._bulletChar = otherOne._bulletChar;
		}

		private float _lineLeading;
		private float _paraLeading;
		private HorizontalJust _hJust;
		private float _indent;
		private char _bulletChar;

		/// <summary>
		/// A bare paragraph tag with no attributes.
		/// </summary>
		public string GetParagraphMarker()
		{
			return "{:p}";
		}

		public string GetMarkup()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("{:p");
			// Any other `HorizontalJust` value adds no `just` attribute.
			switch (_hJust)
			{
			case HorizontalJust.Left: sb.Append(" just=left"); break;
			case HorizontalJust.Center: sb.Append(" just=center"); break;
			case HorizontalJust.Right: sb.Append(" just=right"); break;
			}
			sb.Append(" indent=");
			// The invariant culture makes 1.5 come out as "1.5" and never as "1,5".
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", _indent);
			sb.Append(" linelead=");
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", _lineLeading);
			sb.Append(" paralead=");
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", _paraLeading);
			if (HasBullet)
			{
				sb.Append(" bullet=");
				// The bullet is written as its numeric code, so '*' becomes `bullet=42`.
				sb.Append((int)_bulletChar);
			}
			sb.Append("}");
			return sb.ToString();
		}
	}
}
