/*
 * Models a lexeme as a Token that carries a usage frequency, at most one Sense and a parent
 * Parteme. It keeps the link between lexeme and sense in step on both sides when asked to. It
 * reads and writes lexemes as XML elements with verbose or short names, as a pipe-delimited
 * attribute composite, or as binary whose sense encoding depends on the format version. Sense IDs
 * that are read are either looked up in the model or wrapped in new Sense objects marked
 * IsPlaceholder. A static comparator sorts lexemes by frequency, then by symbol, sense and lexeme
 * ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brevity
{
	public class Lexeme : Token, IComparable<Lexeme>
	{
		public Parteme? ParentParteme { get; set; }
		public Sense? Sense { get; set; }

		/// <summary>
		/// Frequency starts at DefaultFrequency, and SaveToXML omits the count attribute when it
		/// equals that value, so a loaded lexeme without the attribute keeps 1 from the
		/// constructor.
		/// </summary>
		public int Frequency { get; set; }

		public const int DefaultFrequency = 1;

		//
		//ACCESSORS
		//

		public string LemmaFromParteme
		{
			// Falls back to the literal "xxx" when the lexeme has no parent parteme.
			get
			{
				if (ParentParteme != null)
					return ParentParteme.SafetyLabel;

				return "xxx";
			}
		}




		/************************************************************************************************************************
		* CONSTRUCTORS AND OTHER CREATIONAL METHODS
		************************************************************************************************************************/


		public Lexeme(int id, LanguageModel model)
		{
			ID = id;
			ParentModel = model;
			Frequency = DefaultFrequency;
		}

		/// <summary>
		/// Orders by ID alone and ignores frequency and sense; for example, ID 3 against ID 7 gives
		/// -1.
		/// </summary>
		public int CompareTo(Lexeme? lexeme)
		{
			if (ID < lexeme!.ID)
				return -1;
			if (ID > lexeme.ID)
				return 1;
			return 0;
		}



		/// <summary>
		/// Creates a copy of this lexeme, including the parent parteme.
		/// </summary>
		public Lexeme MakeCopy()
		{
			// Passes copySenses as true, so any sense comes across as a new placeholder Sense with
			// the same ID rather than as the shared object.
			Lexeme l = new Lexeme(ID, ParentModel!);
			l.CopyFromLexeme(this, true);
			return l;
		}

		/// <summary>
		/// Copies morphological details from source lexeme into this lexeme.
		/// </summary>
		public void CopyFromLexeme(Lexeme sourceLexeme, bool copySenses)
		{
			this.CopyFromToken(sourceLexeme);
			Frequency = sourceLexeme.Frequency;
			// The copy gets a new Parteme built only from the source parteme's ID, so the two
			// lexemes never share a parteme object.
			ParentParteme = new Parteme(sourceLexeme.ParentParteme!.ID, ParentModel);

			// When copySenses is false or the source has no sense, this lexeme's own sense is
			// cleared rather than kept.
			if (sourceLexeme.Sense != null && copySenses)
			{
				Sense = new Sense(sourceLexeme.Sense.ID, ParentModel!);
				Sense.IsPlaceholder = true;
			}
			else
			{
				Sense = null;
			}
		}






		/************************************************************************************************************************
		* COMPOSITE MORPHEMES BUILDING SUPPORT
		************************************************************************************************************************/

		public void RemoveSense(Sense? sense, bool ensureReciprocity, Language language)
		{
			// The own sense is cleared only when it equals the given sense. With
			// ensureReciprocity, the sense's per-language lexeme list is rewritten without this
			// lexeme even when that sense was not this lexeme's own.
			if (Sense != null && Sense == sense)
				Sense = null;
			if (ensureReciprocity)
			{
				Lexeme[] lexemes = sense!.GetLexemes(language);
				sense.SetLexemes(lexemes.Remove(this), language);
			}
		}

		/// <summary>
		/// Swaps in the given object when the IDs match, for example replacing a placeholder Sense
		/// 42 with the resolved Sense 42. It returns false when there is no sense or the IDs
		/// differ.
		/// </summary>
		public bool ReplaceSenseByID(Sense targetSense)
		{
			if (Sense == null)
				return false;

			if (Sense.ID == targetSense.ID)
			{
				Sense = targetSense;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares with == instead of by ID, unlike ReplaceSenseByID.
		/// </summary>
		public bool HasSense(Sense targetSense)
		{
			if (Sense == null)
				return false;

			if (Sense == targetSense)
				return true;

			return false;
		}

		public void AddSense(Sense? sense, bool ensureReciprocity, Language language)
		{
			if (sense == null)
				return;

			// Passes false back to the sense so that AddLexeme does not call back into this method
			// for the reciprocal link.
			if (ensureReciprocity && (sense.HasLexeme(this, language) == false))
				sense.AddLexeme(this, false, language);

			// A sense with the same ID replaces the current one. Otherwise the sense is set only
			// when the lexeme has none, and a second sense with a different ID throws.
			if (ReplaceSenseByID(sense))
				return;

			if (Sense != null)
				throw new System.Exception("Attempting to add multiple senses to lexeme.");

			Sense = sense;
		}


		/************************************************************************************************************************
		* SERIALIZATION TO AND FROM XML
		************************************************************************************************************************/

		public void SaveToXML(XmlWriter xw, SerializationContext context)
		{
			// LoadFromXML accepts both the verbose and the single-letter element and attribute
			// names.
			if (context.UseVerboseNames)
				xw.WriteStartElement("Lexeme");
			else
				xw.WriteStartElement("L");

			SaveCommonToXML(xw, context);

			if (Frequency != DefaultFrequency)
			{
				if (context.UseVerboseNames)
					xw.WriteAttributeString("Count", Frequency.ToString());
				else
					xw.WriteAttributeString("C", Frequency.ToString());
			}
			// Only the sense ID is written, and loading turns it back into a Sense through the
			// model or a placeholder.
			if (Sense != null)
			{
				if (context.UseVerboseNames)
					xw.WriteAttributeString("Sense", Sense.ID.ToString());
				else
					xw.WriteAttributeString("S", Sense.ID.ToString());
			}
			if (TagCount > 0)
				TagBoss.SaveTagsGroupToXML(xw, Tags, context);

			xw.WriteEndElement();
		}

		public static Lexeme LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
		{
			Lexeme lexeme = new Lexeme(0, model);
			List<Tag> tags = new List<Tag>();

			// Captured before moving to the attributes, because IsEmptyElement is only meaningful
			// while the reader is on the element node.
			bool empty = xr.IsEmptyElement;
			try
			{
				while (xr.MoveToNextAttribute())
				{
					switch (xr.Name)
					{
						case "ID":
							lexeme.ID = System.Convert.ToInt32(xr.Value);
							break;
						case "Label":
						case "L":
							lexeme.SafetyLabel = xr.Value;
							break;
						case "Flags":
						case "F":
							// Flags read here are ORed onto any flags already set rather than
							// replacing them.
							lexeme.Flags |= (TokenFlagsEnum)System.Convert.ToUInt32(xr.Value);
							break;
						case "Count":
						case "C":
							lexeme.Frequency = System.Convert.ToInt32(xr.Value);
							break;
						case "Sense":
						case "S":
							// A placeholder Sense is built when resolution is skipped or the model
							// holds no senses. Otherwise the ID is looked up in the model.
							if ((context.SkipSenseResolution == true) || (model!.HasSenses == false))
							{
								lexeme.Sense = new Sense(System.Convert.ToInt32(xr.Value), model);
								lexeme.Sense.IsPlaceholder = true;
							}
							else
							{
								lexeme.Sense = model.GetSense(System.Convert.ToInt32(xr.Value));
							}
							break;
						case "Ts":
						case "Tags":
							{
								// Comma-separated tag composites are collected in the list and
								// added only after the whole element has been parsed.
								foreach (string tagComposite in xr.Value.Split(',')!)
								{
									Tag tag = model.TagBoss.LoadTagFromXMLAttributeComposite(tagComposite, TagTypeEnum.Generic, context);
									tags.Add(tag);
								}
								break;
							}

						case "Ss":
						case "Senses":
							{
								throw new System.Exception("Attempting to load lexeme with multiple senses.");
							}
					}
				}

				bool done = empty;
				// The first EndElement ends the loop, so the nested tag readers must consume their
				// own end tags or parsing stops early.
				while (!done && xr.Read())
				{
					switch (xr.NodeType)
					{
						case XmlNodeType.Element:
							switch (xr.Name)
							{
								case "Tags":
								case "Ts":
									// A Tags element assigns Tags wholesale, while Tag elements
									// and tag attributes accumulate in the list.
									lexeme.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
									break;
								case "Tag":
								case "T":
									{
										Tag tag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
										tags.Add(tag);
										break;
									}
								case "Sense":
								case "S":
									// Unlike the Sense attribute, this path checks only HasSenses
									// and not SkipSenseResolution.
									while (xr.MoveToNextAttribute())
									{
										if (xr.Name == "ID")
										{
											if (model.HasSenses == true)
											{
												lexeme.Sense = model.GetSense(System.Convert.ToInt32(xr.Value));
											}
											else
											{
												lexeme.Sense = new Sense(System.Convert.ToInt32(xr.Value), model);
												lexeme.Sense.IsPlaceholder = true;
											}
										}
									}
									break;
							}
							break;
						case XmlNodeType.EndElement:
							done = true;
							break;
					}
				}
				if (tags.Count > 0)
					lexeme.AddTagsBlindly(tags);
			}
			catch
			{
				// Writes the lexeme ID and the XML line number to the console before rethrowing as
				// a plain exception.
				System.Console.WriteLine($"Lexeme: {lexeme.ID}\r\nXML Line: {xr.LineNumber}");
				throw new System.Exception();
			}

			return lexeme;
		}


		/// <summary>
		/// Parses "ID|Sense|Flags|Frequency", where trailing fields may be absent and empty fields
		/// are skipped. For example, "12||4" gives ID 12, no sense, flags 4 and the default
		/// frequency 1.
		/// </summary>
		public static Lexeme LoadFromXMLAttributeComposite(string composite, LanguageModel model, SerializationContext context)
		{
			Lexeme lexeme = new Lexeme(0, model);
			string[] values = composite.Split('|')!;

			lexeme.ID = System.Convert.ToInt32(values[0]);
			if (values.Length > 1)
			{
				if (!string.IsNullOrEmpty(values[1]))
				{
					if (context.SkipSenseResolution || !model.HasSenses)
					{
						lexeme.Sense = new Sense(System.Convert.ToInt32(values[1]), model);
						lexeme.Sense.IsPlaceholder = true;
					}
					else
						lexeme.Sense = model.GetSense(System.Convert.ToInt32(values[1]));
				}
				if (values.Length > 2)
				{
					if (!string.IsNullOrEmpty(values[2]))
					{
						lexeme.Flags |= (TokenFlagsEnum)System.Convert.ToUInt32(values[2]);
					}
					if (values.Length > 3)
					{
						if (!string.IsNullOrEmpty(values[3]))
							lexeme.Frequency = System.Convert.ToInt32(values[3]);
					}
				}
			}

			return lexeme;
		}

		/************************************************************************************************************************
		* SERIALIZATION TO AND FROM BINARY
		************************************************************************************************************************/

		public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
		{
			// The binary layout is common token data, then an Int32 frequency, then the sense,
			// then tags, and LoadFromBinary reads them in the same order.
			SaveCommonToBinary(bw, version, context);
			bw.Write(Frequency);
			// Version 14 and later write a Boolean presence flag before the sense ID. Older
			// versions write an Int16 count of 0 or 1.
			if (version >= 14)
			{
				if (Sense == null)
					bw.Write(false);
				else
				{
					bw.Write(true);
					bw.Write(Sense.ID);
				}
			}
			else
			{
				if (Sense == null)
					bw.Write((short)0);
				else
				{
					bw.Write((short)1);
					bw.Write(Sense.ID);
				}
			}
			TagBoss.SaveTagsToBinary(bw, version, Tags, context);
		}

		/// <summary>
		/// Loads the binary for Lexeme.
		/// </summary>
		public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
		{
			LoadCommonFromBinary(br, version, context);
			Frequency = br.ReadInt32();

			if (version >= 14)
			{
				if (br.ReadBoolean())
				{
					int id = br.ReadInt32();
					if (context.SkipSenseResolution || !ParentModel!.HasSenses)
					{
						Sense = new Sense(id, ParentModel);
						Sense.IsPlaceholder = true;
					}
					else
						Sense = ParentModel!.GetSense(id);
				}
			}
			else
			{
				// Older formats store a count, and any count above 1 is rejected because a lexeme
				// holds a single sense.
				short c = br.ReadInt16();
				if (c > 0)
				{
					if (c > 1)
						throw new System.Exception("Attempting to load multiple senses for lexeme.");

					int id = br.ReadInt32();
					if (context.SkipSenseResolution || !ParentModel!.HasSenses)
					{
						Sense = new Sense(id, ParentModel);
						Sense.IsPlaceholder = true;
					}
					else
						Sense = ParentModel!.GetSense(id);
				}
			}
			Tags = ParentModel!.TagBoss.LoadTagsFromBinary(br, version, context);
		}

		/// <summary>
		/// The ID is padded to five digits, and an empty label falls back to the parteme label; ID
		/// 42 with parteme "run" gives "00042 run".
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(SafetyLabel) && ParentParteme != null)
				return $"{ID:00000} {ParentParteme.SafetyLabel}";
			else
				return $"{ID:00000} {SafetyLabel}";

		}

		/// <summary>
		/// Higher frequency sorts first, then lexemes with a sense before those without. Ties then
		/// go by default symbol ID, with a symbol before none, then sense ID and finally lexeme ID,
		/// all ascending. For example, frequencies 5 and 3 return -1.
		/// </summary>
		public static int CompareByFrequencyThenSymbolIDThenSenseID(Lexeme lexeme1, Lexeme lexeme2)
		{
			if (lexeme1.Frequency > lexeme2.Frequency)
				return -1;
			if (lexeme1.Frequency < lexeme2.Frequency)
				return 1;

			Sense? sense1 = lexeme1.Sense;
			Sense? sense2 = lexeme2.Sense;

			// When both senses are null, the comparison falls through to lexeme ID.
			if (sense1 == null)
			{
				if (sense2 != null) return 1;
			}
			else
			{
				if (sense2 == null) return -1;

				Symbol? symbol1 = sense1.DefaultSymbol;
				Symbol? symbol2 = sense2.DefaultSymbol;

				//SORT BY SYMBOL ID
				if (symbol1 == null)
				{
					if (symbol2 != null) return 1;
				}
				else
				{
					if (symbol2 == null) return -1;
					if (symbol1.ID < symbol2.ID)
						return -1;
					if (symbol1.ID > symbol2.ID)
						return +1;
				}

				//SORT BY SENSE ID
				if (sense1.ID < sense2.ID)
					return -1;
				if (sense1.ID > sense2.ID)
					return +1;
			}
			//SORT BY LEXEME ID
			if (lexeme1.ID < lexeme2.ID)
				return -1;
			if (lexeme1.ID > lexeme2.ID)
				return +1;
			return 0;
		}
	}
}
