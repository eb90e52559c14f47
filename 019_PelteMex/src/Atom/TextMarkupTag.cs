/*
 * Parses inline text markup tags of the form {:name ...} into TextMarkupTag objects, then turns
 * them into content chunks or content-wide settings. ParseHelper reads the colon and tag name and
 * maps the name to a TextMarkupTagType through the abbreviations table. It then hands off to a
 * per-type parser that fills the tag's fields and leaves the shared index just past the closing
 * brace. ParseOne, SkipPastTag, ConsumeUpToTag and HasTag walk a string with ParseHelper and treat
 * a doubled {{ as an escaped brace. After parsing, the Is... classifiers tell callers how to use a
 * tag, MakeChunk builds the matching ContentChunk, and ApplyToContent sets the content's vertical
 * justification; several properties share backing fields, so what a field means depends on
 * TagType.
 */
using System;
using System.Drawing;
using System.Text;
using Brevity;
using PelteMex.Core;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.Atom
{	
	/// <summary>
	/// Holds one parsed markup tag: its type plus whichever values that type's parser filled in.
	/// Fields a parser does not touch keep their initializers, such as false, 0, null or the
	/// default Color.
	/// </summary>
	public class TextMarkupTag
	{	
		/// <summary>
		/// Every parser sets this before any value is read; MakeChunk, the classifiers and
		/// ApplyToContent all branch on it.
		/// </summary>
		public TextMarkupTagType TagType{
			get{return _tagType;}
			set{_tagType = value;}
		}
		private TextMarkupTagType _tagType;

		public bool BoolValue{	// literal markup bool property (original: bool)
			get{return _boolValue;}
			set{_boolValue = value;}
		}
		private bool _boolValue = false;

		/// <summary>
		/// Shares _stringValue3 with SoundSpeechString, so writing either one replaces the other.
		/// Slot and slot button tags use this field as the slot name, while button and image
		/// reference tags use it as the sound or speech text.
		/// </summary>
		public string SlotName{	// slot markup property (original: String)
			get{return _stringValue3;}
			set{_stringValue3 = value;}
		}
		/// <summary>
		/// Backed by _stringValue4, which only ParseSlotButtonTag writes. MakeChunk passes it as
		/// the filler in both the symbol form and the plain-slot form of a slot button.
		/// </summary>
		public string SlotButtonFiller{	// slot button markup-only property (original: String)
			get{return _stringValue4;}
			set{_stringValue4 = value;}
		}
		private string _stringValue4;

		/// <summary>
		/// _stringValue2 also holds the text of code tags, which ParseCodeTag writes directly and
		/// MakeChunk reads directly, so for a Code tag this property returns that text.
		/// </summary>
		public string SymbolString{
			get{return _stringValue2;}
			set{_stringValue2 = value;}
		}
		private string _stringValue2;

		/// <summary>
		/// Read from an optional sense= option on button, slot button and image reference tags. It
		/// stays 0 when the option is absent or when a quoted value fails the positive-integer
		/// check.
		/// </summary>
		public int SenseID{
			get{return _intValue3;}
			set{_intValue3 = value;}
		}
		private int _intValue3 = 0;

		/// <summary>
		/// Several parse paths set this to an empty string, and a button's height= path leaves it
		/// null; MakeChunk ignores both because it tests with IsNullOrEmpty.
		/// </summary>
		public string SoundSpeechString{
			get{return _stringValue3;}
			set{_stringValue3 = value;}
		}
		private string _stringValue3;

		/// <summary>
		/// Carries the main quoted text for most tags: the face, sound, voice, speech effect and
		/// atom values, the image source, the slot value, the button label, and the raw keyword of
		/// vertical justification.
		/// </summary>
		public string StringValue{	// literal markup string field (original: String)
			get{return _stringValue;}
			set{_stringValue = value;}
		}
		private string _stringValue;

		/// <summary>
		/// IntValue and ImageWidthValue both read and write _intValue, so an integer tag's value
		/// and an image width use the same storage. ParseButtonTag and ParseSlotButtonTag also
		/// store their height= option there directly.
		/// </summary>
		public int IntValue{	// generic markup int property (original: int)
			get{return _intValue;}
			set{_intValue = value;}
		}
		public int ImageWidthValue{		// image markup-only int property (original: int)
			get{return _intValue;}
			set{_intValue = value;}
		}
		/// <summary>
		/// Only the image and image reference parsers write _intValue2. A value of -1 in both width
		/// and height means the tag gave no size.
		/// </summary>
		public int ImageHeightValue{	// image markup-only int property (original: int)
			get{return _intValue2;}
			set{_intValue2 = value;}
		}
		private int _intValue;
		private int _intValue2;

		/// <summary>
		/// Only the point size tag sets this.
		/// </summary>
		public float FloatValue{	// literal markup float property (original: float)
			get{return _floatValue;}
			set{_floatValue = value;}
		}
		private float _floatValue;

		/// <summary>
		/// Only color and background color tags set this, after ReadColor range-checks each
		/// component.
		/// </summary>
		public Color ColorValue{	// literal markup color property
			get{return _colorValue;}
			set{_colorValue = value;}
		}
		private Color _colorValue;

		/// <summary>
		/// Only paragraph tags get a ParaFormatting instance here; for every other tag it stays
		/// unset.
		/// </summary>
		public ParaFormatting ParaFormatValue{	// paragraph markup property (original: ParaFormatting)
			get{return _paraFormatValue;}
			set{_paraFormatValue = value;}
		}
		private ParaFormatting _paraFormatValue;

		/// <summary>
		/// Only context tags set this, from a word that must exactly match an MPIContextType member
		/// name.
		/// </summary>
		public MPIContextType MPIContextValue{
			get{return _mpiContextValue;}
			set{_mpiContextValue = value;}
		}
		private MPIContextType _mpiContextValue;


		public TextMarkupTag()
		{
		}

		/// <summary>
		/// Tag names indexed by enum value. AbbreviationToTagType casts the matching index to
		/// TextMarkupTagType, so this order must follow the enum's numeric values, and inserting a
		/// name shifts every later mapping. Lookup is exact and case-sensitive: "ptSz" at index 2
		/// yields type 2, while "ptsz" yields BadTag.
		/// </summary>
		private static string[] abbreviations = new string[] {
																 "p",               // TextMarkupTagType.Paragraph
																 "face",			// TextMarkupTagType.Face
																 "ptSz",			// TextMarkupTagType.PointSize
																 "b",				// TextMarkupTagType.Bold
																 "i",				// TextMarkupTagType.Italic
																 "strike",			// TextMarkupTagType.Strike
																 "u",				// TextMarkupTagType.Underline
																 "color",			// TextMarkupTagType.Color
																 "bkgColor",		// TextMarkupTagType.BkgColor
																 "sound",			// TextMarkupTagType.Sound
																 "slot",			// TextMarkupTagType.Slot
																 "button",			// TextMarkupTagType.Button
																 "t",				// TextMarkupTagType.Tab
																 "vjust",			// TextMarkupTagType.VerticalJust
																 "slotButton",		// TextMarkupTagType.SlotButton
																 "code",			// TextMarkupTagType.Code
																 "silence",			// TextMarkupTagType.Silence
																 "voice",			// TextMarkupTagType.Voice
																 "volume",			// TextMarkupTagType.Volume
																 "speed",			// TextMarkupTagType.Speed
																 "pitch",			// TextMarkupTagType.Pitch
																 "emph",			// TextMarkupTagType.Emph
																 "spell",			// TextMarkupTagType.Spell
																 "context",			// TextMarkupTagType.Context
																 "voiceEnd",		// TextMarkupTagType.EndVoice
																 "volumeEnd",		// TextMarkupTagType.EndVolume
																 "speedEnd",		// TextMarkupTagType.EndSpeed
																 "pitchEnd",		// TextMarkupTagType.EndPitch
																 "contextEnd",		// TextMarkupTagType.EndContext
																 "speechStyle",		// TextMarkupTagType.SpeechStyle
																 "speechEffect",	// TextMarkupTagType.SpeechEffect
																 "keyboardKey",     // TextMarkupTagType.KeyboardKey
																 "pb",              // TextMarkupTagType.PageBreak
																 "image",			// TextMarkupTagType.Image
																 "imageRef",		// TextMarkupTagType.ImageRef
																 "atom"				// TextMarkupTagType.Atom
															 };
		
		

		//************************************************ MARKUP PARSING ***********************

		// parse a single tag, format: {:<tag> <stuff>} (throws ArgumentException if the markup is bad)
		public static TextMarkupTag ParseOne(ref string str){
			// assume str starts with {
			int idx = 0;
			// On success str is replaced by the text after the closing brace, or by null when the
			// tag ended the string. For "{:b}xyz", idx ends at 4 and str becomes "xyz".
			TextMarkupTag tag = ParseHelper(str, ref idx);
			// A string that does not start with '{' yields null and leaves str untouched. Bad
			// markup throws from ParseHelper. Markup that ends inside a tag makes a str[idx] read
			// run past the end, which throws IndexOutOfRangeException instead.
			if (tag == null) return null;
			// advance past the tag (and the end brace)
			if (idx >= str.Length) str = null;	// no more stuff;
			else str = str.Substring(idx);
			return tag;
		}
		/// <summary>
		/// Parses the tag starting at str[idx] and advances idx past its closing brace. It returns
		/// null, with idx unchanged, when that character is not '{'. An unknown name arrives here
		/// as BadTag and reaches the default branch.
		/// </summary>
		private static TextMarkupTag ParseHelper(string str, ref int idx){
			// assume str starts with "{"
			if (str[idx] != '{') return null;
			idx = idx + 1;
			TextMarkupTagType type = ParseTagType(str, ref idx);
			// Tags with the same value shape share one parser that is told the type; the types
			// that take extra keywords get their own parser.
			switch(type){
				case TextMarkupTagType.Bold:
				case TextMarkupTagType.Italic:
				case TextMarkupTagType.Strike:
				case TextMarkupTagType.Underline:
				case TextMarkupTagType.Emph:
				case TextMarkupTagType.Spell:
					return ParseBooleanTag(type, str, ref idx);
				case TextMarkupTagType.Paragraph:
					return ParseParagraphTag(str, ref idx);
				case TextMarkupTagType.Face:
				case TextMarkupTagType.Sound:
				case TextMarkupTagType.Voice:
				case TextMarkupTagType.SpeechEffect:
				case TextMarkupTagType.Atom:
					return ParseStringTag(type, str, ref idx);
				case TextMarkupTagType.Image:
					return ParseImageTag(str, ref idx);
				case TextMarkupTagType.ImageRef:
					return ParseImageRefTag(str, ref idx);
				case TextMarkupTagType.Silence:
				case TextMarkupTagType.Volume:
				case TextMarkupTagType.Speed:
				case TextMarkupTagType.Pitch:
					return ParseIntegerTag(type, str, ref idx);
				case TextMarkupTagType.PointSize:
					return ParseFloatTag(type, str, ref idx);
				case TextMarkupTagType.Color:
				case TextMarkupTagType.BkgColor:
					return ParseColorTag(type, str, ref idx);
				case TextMarkupTagType.Slot:
					return ParseSlotTag(str, ref idx);
				case TextMarkupTagType.Button:
					return ParseButtonTag(str, ref idx);
				case TextMarkupTagType.SlotButton:
					return ParseSlotButtonTag(str, ref idx);
				case TextMarkupTagType.Code:
					return ParseCodeTag(str, ref idx);
				case TextMarkupTagType.Tab:
				case TextMarkupTagType.EndVoice:
				case TextMarkupTagType.EndVolume:
				case TextMarkupTagType.EndSpeed:
				case TextMarkupTagType.EndPitch:
				case TextMarkupTagType.EndContext:
				case TextMarkupTagType.SpeechStyle:
				case TextMarkupTagType.KeyboardKey:
				case TextMarkupTagType.PageBreak:
					return ParseSimpleNameTag(type, str, ref idx);
				case TextMarkupTagType.VerticalJust:
					return ParseVerticalJust(str, ref idx);
                case TextMarkupTagType.Context:
                    return ParseContext(str, ref idx);
				default:
					// BadTag, AnyTag and any type without a case land here. This is why
					// ConsumeUpToTag's BadTag mode sees unknown names as parse failures.
					throw new ArgumentException("Unknown tag type in TextMarkupTag.ParseOne");
			}
		}


		/// <summary>
		/// Discards the parsed tag and keeps only the index ParseHelper advanced to. If str does
		/// not start with '{', the index stays 0 and the whole string comes back unchanged. An
		/// empty string throws on the first character read.
		/// </summary>
		public static string SkipPastTag(string str){
			// find and skip the tag, and return what's left of the string (or null)
			int idx = 0;
			ParseHelper(str, ref idx);
			// return the rest of the string (or null if there's no more left)
			if (idx >= str.Length) return null;
			return str.Substring(idx);
		}
		public static string ConsumeUpToTag(TextMarkupTagType tagType, bool unquoteBraces, ref string str){
			// Returns the chunk of str up to the earliest instance of tag, tagType; reduces str to just the remainder
			// (or to null if there's no more remainder left).  If 'unquoteBraces' is true, markup braces are
			// de-quoted in the returned string.
			//
			// Special cases:
			//		tagType == BadTag		// non-existent tag type: stop at any tag that would get
            //                                  //      an ArgumentException when trying to parse it.
			//      tagType == AnyTag		// stop at any instance of any tag

			// handle null str
			if (str == null) return null;
			// beginIdx walks forward through candidate '{' positions. After each parsed tag it
			// jumps to the end of that tag, so braces inside a tag's quoted strings are not
			// treated as new tags.
			int beginIdx = 0;
			string temp;

			// mark when an escaped curly brace is seen
			bool escapedBrace = false;

			// find the next tag
			while ((beginIdx = str.IndexOf('{', beginIdx)) >= 0){		// returns idx of '{' or -1 if none found

				// skip escaped open curly braces (are there any other cases in
				// which a curly brace is needed/must be escaped?  If so, then
				// we need code to test for that here, rather than just checking
				// for two open braces next to each other.
				if (beginIdx == str.Length - 1)
					break;
				// Only a single '{' begins a tag. A doubled '{{' is skipped below as an escaped
				// brace, and a '{' in the last position ends the search as plain text.
				if (str[beginIdx + 1] != '{')
				{
					// read the type of the tag from the string
					int afterTagIdx = beginIdx;
					TextMarkupTag newTag;
					try{
						// afterTagIdx starts at the brace and ends just past the tag's closing
						// brace. Truncated tags raise IndexOutOfRangeException, and the bare catch
						// treats every exception as bad markup.
						newTag = ParseHelper(str, ref afterTagIdx);
					}
					catch{
						// Outside BadTag mode, a bad tag stops the search, and the code after the
						// loop consumes the whole string as if there were no match. In BadTag
						// mode, the text before the bad tag is returned and str keeps the bad tag
						// at its front.
						if (tagType != TextMarkupTagType.BadTag)
							break;
						temp = str.Substring(0, beginIdx);
						str = str.Substring(beginIdx);
						if (escapedBrace && unquoteBraces)
							temp = temp.Replace("{{", "{");
						return temp;
					}

					// done if we found specific tag type or any tag
					if (tagType != TextMarkupTagType.BadTag && (tagType == TextMarkupTagType.AnyTag || newTag.TagType == tagType)){
                        // Note that this test applies to tags that don't quote {.  Every tag
                        // until the desired one will be parsed, which means that the tags that
                        // don't quote braces also get their dequoting.

						// consume up to the tag
						// grab top part and terminate remainder if found a tag that we're looking for

						temp = str.Substring(0, beginIdx);
						// Example with str = "ab{{c{:b}d", Bold and unquoteBraces true. The '{' at
						// 2 is doubled, so beginIdx jumps to 4 and escapedBrace is set. The tag at
						// 5 parses as Bold, so temp is "ab{{c", returned as "ab{c", and str
						// becomes "{:b}d" with the found tag still at its front.
						str = str.Substring(beginIdx);
						// unquote if desired
						if (escapedBrace && unquoteBraces)
							temp = temp.Replace("{{", "{");
						return temp;
					}
					else
						beginIdx = afterTagIdx;		// keep looking
				}
				else
				{
					// Skip past escaped braces
					beginIdx += 2;
					// escapedBrace only controls the Replace calls. It stays true for the rest of
					// the scan, so one escaped brace anywhere before the stop point turns every
					// "{{" in the returned chunk into "{".
					escapedBrace = true;
				}
			}

			// there's no match; consume all of it and return it all
			temp = str;
			// unquote if desired
			if (escapedBrace && unquoteBraces)
				temp = temp.Replace("{{", "{");
			// No stopping tag was found, so the caller gets the whole remainder and str becomes
			// null, the same signal ParseOne uses for an exhausted string.
			str = null;
			return temp;
		}


	/// <summary>
	/// Scans like ConsumeUpToTag but consumes nothing: escaped "{{" pairs are skipped and each
	/// parsed tag is jumped over. The first tag that fails to parse ends the scan with false, even
	/// if a matching tag follows. str must not be null, since IndexOf is called on it directly.
	/// </summary>
	public static bool HasTag(string str, TextMarkupTagType tagType){
		// return true if str contains the specified tag type

		int idx = 0;
		while ((idx = str.IndexOf('{', idx)) >= 0){ // returns idx of '{' or -1 if none found
			// skip escaped open curly braces
			if (idx == str.Length - 1) return false;
			if (str[idx + 1] != '{'){

				// read the type of the tag from the string
				int nextIdx = idx;
				TextMarkupTag newTag;
				try{
					newTag = ParseHelper(str, ref nextIdx);
				}
				catch{
					return false;
				}
				// done if we found specific tag type or any tag
				if (newTag.TagType == tagType || tagType == TextMarkupTagType.AnyTag)
					return true;
				idx = nextIdx;		// keep looking
			}
			else
				idx += 2;
		}
		// there's no match
		return false;
	}


		// Returns the TextMarkupTagType corresponding to the given abbreviation (returns BadTag if no match)
		private static TextMarkupTagType AbbreviationToTagType(string abbr)
		{
			// Stops at the first null entry as well as at the array end. The index of the first
			// equal name becomes the enum value; if no name matches, the result is BadTag.
			for (int i = 0; i < abbreviations.Length && abbreviations[i] != null; ++i)
				if (abbreviations[i] == abbr)
					return (TextMarkupTagType)i;
			return TextMarkupTagType.BadTag;
		}
		/// <summary>
		/// Expects str[idx] to be the ':' after the brace. It reads letters, digits and underscores
		/// as the name and leaves idx on the first other character: for "{:ptSz=9}" it reads "ptSz"
		/// and stops at '='. With no colon it returns BadTag and does not move idx.
		/// </summary>
		private static TextMarkupTagType ParseTagType(string str, ref int idx){
			if (str[idx] != ':') return TextMarkupTagType.BadTag;
			idx = idx + 1;		// skip past colon
			int beginIdx = idx;
			// This loop reads str[idx] directly, so a name that runs to the end of the string
			// throws IndexOutOfRangeException.
			while (IsCommandChar(str[idx]))
				idx = idx + 1;
			return AbbreviationToTagType(str.Substring(beginIdx, idx - beginIdx));
		}

		/// <summary>
		/// Accepts {:b} as on and {:b-} as off. The '-' must follow the name directly, because
		/// whitespace is skipped only after it, so "{:b -}" is rejected at the brace check.
		/// </summary>
		private static TextMarkupTag ParseBooleanTag(TextMarkupTagType tagType, string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = tagType;
			if (str[idx] == '-'){
				idx = idx + 1;
				newTag.BoolValue = false;
			}
			else
				newTag.BoolValue = true;
			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Tags such as {:t} and {:pb} carry no value; only whitespace may sit between the name and
		/// the closing brace.
		/// </summary>
		private static TextMarkupTag ParseSimpleNameTag(TextMarkupTagType tagType, string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = tagType;
			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Reads name = number: "{:volume = -5}" gives IntValue -5, and spaces around '=' are
		/// allowed. Silence tags store their number here too, and MakeChunk reads it as _intValue.
		/// </summary>
		private static TextMarkupTag ParseIntegerTag(TextMarkupTagType tagType, string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = tagType;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.IntValue = ReadNumber(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// ReadFloat takes digits and at most one '.', with no sign. So "{:ptSz=10.5}" gives 10.5,
		/// while "{:ptSz=-2}" fails because no digits are read.
		/// </summary>
		private static TextMarkupTag ParseFloatTag(TextMarkupTagType tagType, string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = tagType;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);


			newTag.FloatValue = ReadFloat(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// The value must be quoted with ' or ". Face, sound, voice, speech effect and atom tags
		/// use this form: {:voice='x'} sets StringValue to x.
		/// </summary>
		private static TextMarkupTag ParseStringTag(TextMarkupTagType tagType, string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = tagType;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.StringValue = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// The value is four comma-separated integers; ReadColor rejects any that fall outside 0 to
		/// 255 before it builds the Color.
		/// </summary>
		private static TextMarkupTag ParseColorTag(TextMarkupTagType tagType, string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = tagType;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);


			newTag.ColorValue = ReadColor(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Reads keyword=value pairs in any order until the closing brace, as in {:p just=center
		/// indent=10}. A repeated keyword overwrites the earlier value, and any keyword left out
		/// keeps what the constructor set. bullet takes a character code, so bullet=42 gives '*'.
		/// </summary>
		private static TextMarkupTag ParseParagraphTag(string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.Paragraph;
			// The formatting object is built before any keyword is read so that each branch can
			// set one field on it.
			newTag.ParaFormatValue = new ParaFormatting(-1, -1, HorizontalJust.NotSpecified, -1);
			EatWhite(str, ref idx);
			while (str[idx] != '}'){
				// Keywords are matched ordinally, so "Just" is an error, and so is any value after
				// just other than left, center or right.
				string type = ReadKeyword(str, ref idx);
				if ("just".Equals(type, StringComparison.Ordinal)){
					EatWhite(str, ref idx);
					if (str[idx] != '=')
						throw new ArgumentException("Bad markup encountered");
					idx = idx + 1;
					EatWhite(str, ref idx);
					type = ReadKeyword(str, ref idx);
					if ("left".Equals(type, StringComparison.Ordinal))
						newTag.ParaFormatValue.HorzJust = HorizontalJust.Left;
					else if ("center".Equals(type, StringComparison.Ordinal))
						newTag.ParaFormatValue.HorzJust = HorizontalJust.Center;
					else if ("right".Equals(type, StringComparison.Ordinal))
						newTag.ParaFormatValue.HorzJust = HorizontalJust.Right;
					else
						throw new ArgumentException("Bad markup encountered (following just)");
				}
				else if ("indent".Equals(type, StringComparison.Ordinal)){
					EatWhite(str, ref idx);
					if (str[idx] != '=')
						throw new ArgumentException("Bad markup encountered");
					idx = idx + 1;
					EatWhite(str, ref idx);
					newTag.ParaFormatValue.Indentation = ReadNumber(str, ref idx);
				}
				else if ("bullet".Equals(type, StringComparison.Ordinal)){
					EatWhite(str, ref idx);
					if (str[idx] != '=')
						throw new ArgumentException("Bad markup encountered");
					idx = idx + 1;
					EatWhite(str, ref idx);
					newTag.ParaFormatValue.BulletChar = (char)ReadNumber(str, ref idx);
				}
				else if ("linelead".Equals(type, StringComparison.Ordinal)){
					EatWhite(str, ref idx);
					if (str[idx] != '=')
						throw new ArgumentException("Bad markup encountered");
					idx = idx + 1;
					EatWhite(str, ref idx);
					newTag.ParaFormatValue.LineLeading = ReadNumber(str, ref idx);
				}
				else if ("paralead".Equals(type, StringComparison.Ordinal)){
					EatWhite(str, ref idx);
					if (str[idx] != '=')
						throw new ArgumentException("Bad markup encountered");
					idx = idx + 1;
					EatWhite(str, ref idx);
					newTag.ParaFormatValue.ParaLeading = ReadNumber(str, ref idx);
				}
				else
					throw new ArgumentException("Bad markup encountered");
				// Skipping whitespace here lets the loop condition see the closing brace after a
				// value, as in "indent=10 }".
				EatWhite(str, ref idx);
			}
			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Form {:slot='name' value='text'}: the name goes to SlotName (_stringValue3) and the
		/// value to StringValue. The value keyword is required and compared exactly.
		/// </summary>
		private static TextMarkupTag ParseSlotTag(string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.Slot;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);


			newTag.SlotName = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (ReadKeyword(str, ref idx) != "value")
				throw new ArgumentException("Bad markup encountered");
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.StringValue = ReadString(str, ref idx);

			EatWhite(str, ref idx);

			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Accepts either {:image='f'} with no size, which sets width and height to -1, or
		/// {:image='f' width=W height=H} with both keywords in that order. A width without a height
		/// is rejected.
		/// </summary>
		private static TextMarkupTag ParseImageTag(string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.Image;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;

			EatWhite(str, ref idx);
			newTag.StringValue = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}'){
				if (ReadKeyword(str, ref idx) != "width")
					throw new ArgumentException("Bad markup encountered");
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered");
				idx = idx + 1;
				EatWhite(str, ref idx);
				newTag.ImageWidthValue = ReadNumber(str, ref idx);
				EatWhite(str, ref idx);
				if (ReadKeyword(str, ref idx) != "height")
					throw new ArgumentException("Bad markup encountered");
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered");
				idx = idx + 1;
				EatWhite(str, ref idx);
				newTag.ImageHeightValue = ReadNumber(str, ref idx);
				EatWhite(str, ref idx);
			}
			else
				newTag.ImageWidthValue = newTag.ImageHeightValue = -1;
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Works like ParseImageTag, but an optional sense= may come first. If the tag closes right
		/// after sense, the method returns early with width and height still at their initial 0 and
		/// SoundSpeechString empty; otherwise width and height must follow.
		/// </summary>
		private static TextMarkupTag ParseImageRefTag(string str, ref int idx)
		{
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.ImageRef;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;

			EatWhite(str, ref idx);
			newTag.StringValue = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}'){
				string id = ReadKeyword(str, ref idx);
				if ("sense".Equals(id, StringComparison.Ordinal)){
					EatWhite(str, ref idx);
					if (str[idx] != '=')
						throw new ArgumentException("Bad markup encountered - equals after sense expected");
					idx = idx + 1;

					EatWhite(str, ref idx);
					// some content quotes the sense id
					if (str[idx] == '\'')
					{
						// A quoted sense id is read as a string and converted only when it passes
						// the positive-integer check; otherwise SenseID keeps 0.
						string strval = ReadString(str, ref idx);
						// fall back on default for non-numeric values
						if (CultureBoss.IsPositiveInteger(strval))
							newTag.SenseID = Convert.ToInt32(strval);
					}
					else
					{ 
						newTag.SenseID = ReadNumber(str, ref idx);
					}

					EatWhite(str, ref idx);
					if (str[idx] == '}')
					{
						idx = idx + 1;
						newTag.SoundSpeechString = "";
						return newTag;
					}
					else
						id = ReadKeyword(str, ref idx);
				}

				if (!id.Equals("width"))
					throw new ArgumentException("Bad markup encountered");
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered");
				idx = idx + 1;
				EatWhite(str, ref idx);
				newTag.ImageWidthValue = ReadNumber(str, ref idx);
				EatWhite(str, ref idx);
				if (ReadKeyword(str, ref idx) != "height")
					throw new ArgumentException("Bad markup encountered");
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered");
				idx = idx + 1;
				EatWhite(str, ref idx);
				newTag.ImageHeightValue = ReadNumber(str, ref idx);
				EatWhite(str, ref idx);
			}
			else
				newTag.ImageWidthValue = newTag.ImageHeightValue = -1;
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}

		/// <summary>
		/// Requires label= then symbol=, each a quoted string. After those it accepts an optional
		/// sense= and then one optional height=, sound= or speech=, in that order. BoolValue
		/// records whether sound or speech appeared, and MakeChunk uses it to choose SoundFile or
		/// SpeechText: speech='hi' gives BoolValue false and SoundSpeechString hi.
		/// </summary>
		private static TextMarkupTag ParseButtonTag(string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.Button;
			EatWhite(str, ref idx);
            if (!"label".Equals(ReadKeyword(str, ref idx), StringComparison.Ordinal))
                throw new ArgumentException("Bad markup encountered - label expected");
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered - equals after label expected");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.StringValue = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (!"symbol".Equals(ReadKeyword(str, ref idx), StringComparison.Ordinal))
				throw new ArgumentException("Bad markup encountered - symbol expected");
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered - equals after symbol expected");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.SymbolString = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			// Closing right after the symbol is the shortest valid form. The sound/speech text is
			// set empty so that MakeChunk's IsNullOrEmpty test skips it.
			if (str[idx] == '}'){
				// that's all
				idx = idx + 1;
				newTag.SoundSpeechString = "";
				return newTag;
			}

			string idx_ = ReadKeyword(str, ref idx);
			if ("sense".Equals(idx_, StringComparison.Ordinal)){
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered - equals after sense expected");
				idx = idx + 1;

				EatWhite(str, ref idx);
				// some content quotes the sense id
				if (str[idx] == '\'')
				{
					string strval = ReadString(str, ref idx);
					// fall back on default for non-numeric values
					if (CultureBoss.IsPositiveInteger(strval))
						newTag.SenseID = Convert.ToInt32(strval);
				}
				else
				{
					newTag.SenseID = ReadNumber(str, ref idx);
				}

				EatWhite(str, ref idx);
				if (str[idx] == '}'){
					idx = idx + 1;
					newTag.SoundSpeechString = "";
					return newTag;
				}
				else
					idx_ = ReadKeyword(str, ref idx);
			}

			if ("height".Equals(idx_, StringComparison.Ordinal)){
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered - equals after height expected");
				idx = idx + 1;
				EatWhite(str, ref idx);
				// Stored in _intValue, the same field as IntValue and ImageWidthValue.
				// SoundSpeechString is not set on this path and stays null.
				newTag._intValue = ReadNumber(str, ref idx);

				EatWhite(str, ref idx);
			}
			else if ("sound".Equals(idx_, StringComparison.Ordinal) || "speech".Equals(idx_, StringComparison.Ordinal)){
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered - equals after height expected");
				idx = idx + 1;
				EatWhite(str, ref idx);
				newTag.SoundSpeechString = ReadString(str, ref idx);
				EatWhite(str, ref idx);
				// The keyword used decides the meaning, not the text: true marks a sound file,
				// false marks speech text.
				newTag.BoolValue = "sound".Equals(idx_, StringComparison.Ordinal);
			}
			else
				newTag.SoundSpeechString = "";

			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered - end brace expected");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Uses a fixed order: label, symbol, optional sense, optional height, then the required
		/// slot and value. Putting height before sense fails at the slot check. The slot name goes
		/// to SlotName and the value to SlotButtonFiller, so the two never share storage.
		/// </summary>
		private static TextMarkupTag ParseSlotButtonTag(string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.SlotButton;
			EatWhite(str, ref idx);
			if (!"label".Equals(ReadKeyword(str, ref idx), StringComparison.Ordinal))
				throw new ArgumentException("Bad markup encountered - label expected");
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered - equals after label expected");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.StringValue = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (!"symbol".Equals(ReadKeyword(str, ref idx), StringComparison.Ordinal))
				throw new ArgumentException("Bad markup encountered - symbol expected");
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered - equals after symbol expected");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.SymbolString = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			// Unlike the button parser, a closing brace is not accepted here, because slot and
			// value must still follow.
			string type = ReadKeyword(str, ref idx);
			if ("sense".Equals(type, StringComparison.Ordinal)){
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered - equals after sense expected");
				idx = idx + 1;

				EatWhite(str, ref idx);
				// some content quotes the sense id
				if (str[idx] == '\'')
				{
					string strval = ReadString(str, ref idx);
					// fall back on default for non-numeric values
					if (CultureBoss.IsPositiveInteger(strval))
						newTag.SenseID = Convert.ToInt32(strval);
				}
				else
				{
					newTag.SenseID = ReadNumber(str, ref idx);
				}
				EatWhite(str, ref idx);
				type = ReadKeyword(str, ref idx);
			}

			if ("height".Equals(type, StringComparison.Ordinal)){
				EatWhite(str, ref idx);
				if (str[idx] != '=')
					throw new ArgumentException("Bad markup encountered - equals after height expected");
				idx = idx + 1;
				EatWhite(str, ref idx);
				newTag._intValue = ReadNumber(str, ref idx);

				EatWhite(str, ref idx);
				type = ReadKeyword(str, ref idx);
			}
			if (!"slot".Equals(type, StringComparison.Ordinal))
				throw new ArgumentException("Bad markup encountered - slot expected");
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered - equals after slot expected");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.SlotName = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (!"value".Equals(ReadKeyword(str, ref idx), StringComparison.Ordinal))
				throw new ArgumentException("Bad markup encountered - slot filler expected");
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered - equals after value expected");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.SlotButtonFiller = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered - end brace expected");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// Stores the quoted text directly in _stringValue2, which SymbolString also exposes;
		/// MakeChunk passes it, together with showCode, to CodeChunk.
		/// </summary>
		private static TextMarkupTag ParseCodeTag(string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.Code;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);


			newTag._stringValue2 = ReadString(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
		/// <summary>
		/// The keyword is stored without being checked. ApplyToContent maps bottom and center and
		/// treats every other word as top, so {:vjust=middle} parses and later applies as top.
		/// </summary>
		private static TextMarkupTag ParseVerticalJust(string str, ref int idx){
			// assume we've parsed the tag type already
			TextMarkupTag newTag = new TextMarkupTag();
			newTag.TagType = TextMarkupTagType.VerticalJust;
			EatWhite(str, ref idx);
			if (str[idx] != '=')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);

			newTag.StringValue = ReadKeyword(str, ref idx);

			EatWhite(str, ref idx);
			if (str[idx] != '}')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return newTag;
		}
        /// <summary>
        /// Accepts only a word that exactly names an MPIContextType member, case included, since
        /// that is what Enum.IsDefined requires. The brace is checked before the conversion, and
        /// idx moves past the brace only after MPIContextValue is set.
        /// </summary>
        private static TextMarkupTag ParseContext(string str, ref int idx)
        {
            // assume we've parsed the tag type already
            TextMarkupTag newTag = new TextMarkupTag();
            newTag.TagType = TextMarkupTagType.Context;
            EatWhite(str, ref idx);
            if (str[idx] != '=')
                throw new ArgumentException("Bad markup encountered");
            idx = idx + 1;
            EatWhite(str, ref idx);

            string context = ReadKeyword(str, ref idx);
            EatWhite(str, ref idx);
            if (str[idx] != '}' || !Enum.IsDefined(typeof(MPIContextType), context))
                throw new ArgumentException("Bad markup encountered");
            newTag.MPIContextValue = (MPIContextType)TextConverter.Enum(typeof(MPIContextType), context, MPIContextType.Regular);
            idx = idx + 1;
            return newTag;
        }
		/// <summary>
		/// Tag names allow letters, digits and '_', but unlike ReadKeyword they do not allow '.'.
		/// </summary>
		private static bool IsCommandChar(char c){
			return char.IsLetterOrDigit(c) || c == '_';
		}
		/// <summary>
		/// Checks bounds, so it may leave idx equal to str.Length; the caller's next str[idx] read
		/// then throws IndexOutOfRangeException.
		/// </summary>
		private static void EatWhite(string str, ref int idx){
			while (idx < str.Length && char.IsWhiteSpace(str[idx]))
				idx = idx + 1;
		}
		/// <summary>
		/// One buffer shared by ReadNumber, ReadFloat, ReadString and ReadKeyword across all calls.
		/// Each reader clears Length first and copies the text out with ToString before returning,
		/// so correct results depend on one read finishing before another starts.
		/// </summary>
		private static StringBuilder _formatReadBuffer = new StringBuilder();
		/// <summary>
		/// Takes an optional leading '-' followed by digits and stops at the first other character:
		/// "-12}" gives -12 with idx on '}'. If nothing is read at all, it throws.
		/// </summary>
		private static int ReadNumber(string str, ref int idx){
			_formatReadBuffer.Length = 0;
			if (str[idx] == '-')
				_formatReadBuffer.Append(str[idx++]);
			while (idx < str.Length && char.IsDigit(str[idx])){
				_formatReadBuffer.Append(str[idx++]);
			}
			if (_formatReadBuffer.Length == 0)
				throw new ArgumentException("Bad markup encountered");
			return TextConverter.Int(_formatReadBuffer.ToString(), 0);
		}
		private static float ReadFloat(string str, ref int idx){
			_formatReadBuffer.Length = 0;
			bool gotDecimalPt = false;
			// A second '.' ends the number rather than raising an error. So "1.2.3" reads 1.2, and
			// the caller then fails on the leftover '.' when it expects '}'.
			while (idx < str.Length && (char.IsDigit(str[idx]) || (str[idx] == '.' && !gotDecimalPt))){
				if (str[idx] == '.')
					gotDecimalPt = true;
				_formatReadBuffer.Append(str[idx++]);
			}
			if (_formatReadBuffer.Length == 0)
				throw new ArgumentException("Bad markup encountered");
			return TextConverter.Float(_formatReadBuffer.ToString(), 0f);
		}
		/// <summary>
		/// Opens with ' or " and closes only at the same character, so the other quote character
		/// may appear inside. A backslash makes the next character literal, so 'it\'s' reads it's,
		/// and idx ends just past the closing quote.
		/// </summary>
		private static string ReadString(string str, ref int idx){
			if (str[idx] != '\"' && str[idx] != '\'')
				throw new ArgumentException("Bad markup encountered - missing initial quote");
			char quote = str[idx];
			idx = idx + 1;
			_formatReadBuffer.Length = 0;
			while (idx < str.Length && str[idx] != quote){
				// A backslash as the last character exits the loop with idx at the end, and the
				// unterminated check below then reports bad markup.
				if (str[idx] == '\\')
					if ((idx = idx + 1) == str.Length)
						break;
				_formatReadBuffer.Append(str[idx++]);
			}
			if (idx == str.Length)
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			return _formatReadBuffer.ToString();
		}
		/// <summary>
		/// Reads four integers separated by commas. The range test runs only after all four are
		/// read, so a value such as 300 fails at the end, before Color.FromArgb is reached.
		/// </summary>
		private static Color ReadColor(string str, ref int idx){
			int r = ReadNumber(str, ref idx);
			EatWhite(str, ref idx);
			if (str[idx] != ',')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;

			int g = ReadNumber(str, ref idx);
			EatWhite(str, ref idx);
			if (str[idx] != ',')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);

			int b = ReadNumber(str, ref idx);
			EatWhite(str, ref idx);
			if (str[idx] != ',')
				throw new ArgumentException("Bad markup encountered");
			idx = idx + 1;
			EatWhite(str, ref idx);


			int a = ReadNumber(str, ref idx);
			if (r < 0 || r > 255 || g < 0 || g > 255 || b < 0 || b > 255 || a < 0 || a > 255)
				throw new ArgumentException("Bad markup encountered");
			return Color.FromArgb(r, g, b, a);
		}

		/// <summary>
		/// Reads letters, digits, '.' and '_' and leaves idx on the next character. If nothing is
		/// read it throws, so a quoted string or a sign where a keyword is expected fails here.
		/// </summary>
		private static string ReadKeyword(string str, ref int idx){
			_formatReadBuffer.Length = 0;
			while (idx < str.Length && (char.IsLetterOrDigit(str[idx]) || ((str[idx] == '.') || (str[idx] == '_')))){
				_formatReadBuffer.Append(str[idx++]);
			}
			if (_formatReadBuffer.Length == 0) throw new ArgumentException("Bad markup encountered");
			return _formatReadBuffer.ToString();
		}
		
        //***
		public bool IsTextFormatting()
			// true if it's the kind of tag that a single chunk can have
		{
			// Covers the tags that set character appearance. The three classifiers do not overlap,
			// and Paragraph, VerticalJust and PageBreak belong to none of them.
			switch (TagType)
			{
				case TextMarkupTagType.Bold:
				case TextMarkupTagType.Italic:
				case TextMarkupTagType.Strike:
				case TextMarkupTagType.Underline:
				case TextMarkupTagType.Color:
				case TextMarkupTagType.BkgColor:
				case TextMarkupTagType.Face:
				case TextMarkupTagType.PointSize:
					return true;
				default:
					return false;
			}
		}

		public bool IsSpeechStyle()
			// true if it's the kind of tag that's used for formatting speech chunks
		{
			// Emph and Spell are parsed as boolean tags but count as speech formatting here. The
			// SpeechStyle tag type is not in this list; it belongs to IsChunkMaker.
			switch (TagType)
			{
				case TextMarkupTagType.Voice:
				case TextMarkupTagType.Volume:
				case TextMarkupTagType.Speed:
				case TextMarkupTagType.Pitch:
				case TextMarkupTagType.Emph:
				case TextMarkupTagType.Context:
				case TextMarkupTagType.EndVoice:
				case TextMarkupTagType.EndVolume:
				case TextMarkupTagType.EndSpeed:
				case TextMarkupTagType.EndPitch:
				case TextMarkupTagType.EndContext:
				case TextMarkupTagType.Spell:
					return true;
				default:
					return false;
			}
		}

		public bool IsChunkMaker()
			// true if it's the kind of tag that a chunk (as opposed to formats stuff) is made up of
		{
			// Exactly the types MakeChunk has a case for, so a tag that passes this check gets a
			// chunk there rather than falling through to null.
			switch (TagType)
			{
				case TextMarkupTagType.Sound:
				case TextMarkupTagType.Slot:
				case TextMarkupTagType.Button:
				case TextMarkupTagType.Tab:
				case TextMarkupTagType.SlotButton:
				case TextMarkupTagType.Code:
				case TextMarkupTagType.Silence:
				case TextMarkupTagType.SpeechStyle:
				case TextMarkupTagType.SpeechEffect:
				case TextMarkupTagType.KeyboardKey:
                case TextMarkupTagType.Image:
				case TextMarkupTagType.ImageRef:
				case TextMarkupTagType.Atom:
					return true;
				default:
					return false;
			}
		}

		// Ensures a shared MediaCacheManager isn't created for each symbol reference.
		public static MpsMediaCacheManager GetMediaMngr(TextLine line)
		{
			// Follows line to its paragraph, content and owner, and returns null as soon as any of
			// those links is null; SymbolReference then receives that null.
			if (line != null 
				&& line.OwningParagraph != null 
				&& line.OwningParagraph.OwningContent != null 
				&& line.OwningParagraph.OwningContent.Owner != null)

				return line.OwningParagraph.OwningContent.Owner.MainWindow.MediaManager;

			return null;
		}

		//***
		//  Create a chunk from this tag 
		//***
		public ContentChunk MakeChunk(TextLine line, TextFormatting format, SpeechStyle style, bool showCode)
		{
            // Each case passes line, format and style through and adds the values its parser
            // filled in; types without a case return null.
            switch (TagType)
			{
				case TextMarkupTagType.Sound:
					return new SoundChunk(line, format, style, _stringValue);
				case TextMarkupTagType.Slot:
					return new SlotChunk(line, format, style, SlotName, _stringValue);
				case TextMarkupTagType.Tab:
					return new TabChunk(line, format, style);
				case TextMarkupTagType.Button:
					// When the content forbids symbols, a button falls back to plain text showing
					// its label, and a slot button below falls back to an ordinary slot with its
					// filler.
					if (line != null
						&& line.OwningParagraph != null
						&& line.OwningParagraph.OwningContent != null
						&& line.OwningParagraph.OwningContent.DontAllowSymbols)
						return new TextChunk(line, format, style, StringValue);					
					// SymbolString and SenseID form the symbol reference, which shares the owner's
					// media manager when GetMediaMngr finds one.
					SymButtonChunk button = new SymButtonChunk(line, format, style, StringValue, new SymbolReference(SymbolString, SenseID, GetMediaMngr(line)), -1);
					if (!String.IsNullOrEmpty(SoundSpeechString)){
						// ParseButtonTag set BoolValue from the keyword used: sound fills
						// SoundFile, and speech fills SpeechText.
						if (BoolValue)
							button.SoundFile = SoundSpeechString;
						else
							button.SpeechText = SoundSpeechString;
					}
                    return button;

               case TextMarkupTagType.SlotButton:
					if (line != null
						&& line.OwningParagraph != null
						&& line.OwningParagraph.OwningContent != null
						&& line.OwningParagraph.OwningContent.DontAllowSymbols)
						return new SlotChunk(line, format, style, SlotName, SlotButtonFiller);
					return new SlotButtonChunk(line, format, style, StringValue, new SymbolReference(SymbolString, SenseID, GetMediaMngr(line)), SlotName, SlotButtonFiller);
				case TextMarkupTagType.Code:
					return new CodeChunk(line, format, style, _stringValue2, showCode);
				case TextMarkupTagType.Silence:
					// _intValue holds the number read by ParseIntegerTag for {:silence=N}.
					return new SilenceChunk(line, format, style, _intValue);
				case TextMarkupTagType.SpeechStyle:
					return new SpeechStyleChunk(line, format, style);
				case TextMarkupTagType.SpeechEffect:
					return new SpeechEffectChunk(line, format, style, _stringValue);
				case TextMarkupTagType.Image:
				case TextMarkupTagType.ImageRef:
					// Both image forms share one chunk type, and the -1 width and height set for
					// tags without a size pass straight through.
					return new ImageChunk(line, format, style, _stringValue, ImageWidthValue, ImageHeightValue);
				case TextMarkupTagType.KeyboardKey:
					return new KeyChunk(line, format, style, showCode);
				// This case reads line.OwningParagraph.OwningContent.Owner directly, so atom tags
				// need a line whose paragraph and content are set.
				case TextMarkupTagType.Atom:
					// AtomChunks store a reference to the MpsProject, in order to create
					// MediaAtomBlocks for themselves with the appropriate reference to the
					// MpsMediaCacheManager.
					return new AtomChunk(line, format, style, _stringValue, line.OwningParagraph.OwningContent.Owner);
			}

			// unknown tag type
			return null;
		}
		
		//***
		internal bool IsContentScope()
			// true if it's the kind of tag that always applies to an entire TextContent object
		{
			// Only vertical justification applies to the whole content. MakeChunk has no case for
			// it; ApplyToContent handles it instead.
			return (_tagType == TextMarkupTagType.VerticalJust);
		}
		

		// applies any tag data that would affect the containing TextContent object 
		internal void ApplyToContent(TextContent textContent)
		{
			// Other tag types leave the content untouched. For {:vjust=bottom}, VJust becomes
			// Bottom, and an unrecognized word falls through to Top.
			if (_tagType == TextMarkupTagType.VerticalJust){
				if ("bottom".Equals(_stringValue, StringComparison.Ordinal))
					textContent.VJust = VerticalJust.Bottom;
				else if ("center".Equals(_stringValue, StringComparison.Ordinal))
					textContent.VJust = VerticalJust.Center;
				else	// top by default
					textContent.VJust = VerticalJust.Top;
			}
		}
	}
}
