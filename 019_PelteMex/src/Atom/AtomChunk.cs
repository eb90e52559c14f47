/*
 * Wraps another atom so it can sit inline in a text line as one chunk. The atom is either passed
 * in directly or rebuilt from saved XML by `AtomOpen.LoadOneAtom`, which uses the main window
 * reached through the line's paragraph, content and owner. Both constructors end in the same
 * setup, so a copied or parsed atom gets the same inline treatment. Markup output saves the atom
 * to XML, removes line breaks, escapes quotes and wraps the result in `{:atom='...'}`. Plain and
 * spoken text both come from the atom's `ChunkText`.
 */
using System;
using System.Text;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using drawing = System.Drawing;

namespace PelteMex.Atom
{
	/// <summary>
	/// A chunk that embeds an atom
	/// </summary>
	public class AtomChunk : ContentChunk
	{
		private Atom _atom;
		public Atom Atom {get {return _atom;}}

        public AtomChunk(TextLine line, TextFormatting format, SpeechStyle style, Atom atom, Atom owner)
            : base(line, format, style)
		{
			_atom = atom;
			// The text layout places the embedded atom, so user move and resize are removed and
			// its position is zeroed. The parent link is cleared and the owner is set to the atom
			// that holds the text.
			_atom.RemoveCapabilities(Capability.Movable | Capability.Sizable);
			_atom.Position = new Point(0,0);
			_atom.Parent = null;
			_atom.Owner = owner;
		}

        public AtomChunk(TextLine line, TextFormatting format, SpeechStyle style, string atomStr, Atom owner)
            : this(line, format, style, MakeAtomFromString(atomStr, line), owner)
		{

        }

		private static Atom MakeAtomFromString(string str, TextLine line)
		{
			// Loading needs the main window at the end of the chain line → paragraph → content →
			// owner. If any link is null, the method returns null without parsing the string.
			if (line == null || line.OwningParagraph == null || line.OwningParagraph.OwningContent == null
				|| line.OwningParagraph.OwningContent.Owner == null || line.OwningParagraph.OwningContent.Owner.MainWindow == null)
			{
				return null;
			}
			using (System.IO.StringReader rdr = new System.IO.StringReader(str))
			{
				XPathDocument doc = new XPathDocument(rdr);
				// Moves to the first top-level element, which is taken as the atom's saved XML.
				XPathNodeIterator iter = doc.CreateNavigator().SelectChildren(XPathNodeType.Element);
				iter.MoveNext();
				return AtomOpen.LoadOneAtom(iter.Current, line.OwningParagraph.OwningContent.Owner.MainWindow, true);
			}
		}

		public override ContentChunk DeepCopyOf()
		{
			// The copy clones the atom and keeps the same owner, and the constructor then repeats
			// the inline setup on the clone. The line, format and speech style objects are passed
			// on as they are.
			return new AtomChunk(_parentTextLine, _format, _speechStyle, (Atom)_atom.Clone(), _atom.Owner);
		}

		public override string GetMarkedUpText(TextFormatting format,bool includeFormatting, int pos1, int pos2)
		{
			// Format, `includeFormatting` and positions are ignored, so the whole atom is emitted
			// each time.
			return EncodeMarkup(_atom);
		}

		public static string EncodeMarkup(Atom atom)
		{
			// A backslash is put before each `'` or `"`, so the atom's XML attribute quotes cannot
			// end the single-quoted value early.
			string atomstr = ContentChunk.EscapeQuotes(GetAtomString(atom));
			return "{:atom='" + atomstr + "'}";
		}

        public override string GetSpeakingText(int pos1, int pos2)
        {
            // An empty or null `ChunkText` gives an empty spoken string; otherwise it is wrapped
            // in the same `{:atom='...'}` form.
            string md5 = _atom.ChunkText;
            if (string.IsNullOrEmpty(md5))
            {
                return "";
            }
            else
            {
                return "{:atom='" + md5 + "'}";
            }
        }

		private static string GetAtomString(Atom atom)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "  ";
			StringBuilder swOut = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(swOut, settings))
			{
				writer.WriteStartDocument();
				atom.Save(writer);
				writer.WriteEndDocument();
			}
			// Removes CR and LF from the indented XML so the markup stays on one line; the
			// two-space indents remain.
			return swOut.ToString().Replace("\r", "").Replace("\n", "");
		}

        public override string GetText(int pos1, int pos2)
        {
            return _atom.ChunkText;
        }
    }
}
