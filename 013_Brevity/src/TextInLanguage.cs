/*
 * Holds one label per ISO language name, where the label can gather several distinct parts joined
 * by "@@@", and moves it to and from two XML layouts and a binary stream. AddLabel merges new text
 * into CompositeLabel, GetLabel picks a label for a requested language from a list with one
 * fallback language, and each Save/Load pair writes and reads the same two values in matching
 * order.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Brevity
{
        public class TextInLanguage
        {   
            public string IsoLanguageName { get; set; }
            public string CompositeLabel { get; set; }

            public TextInLanguage(string isoLanguageName, string compositeLabel)
            {  
                IsoLanguageName = isoLanguageName;
                CompositeLabel = compositeLabel;
            }

            public void AddLabel(String label)
            {
                // Trimming means surrounding spaces neither create a separate part nor defeat the
                // duplicate test, and a label that is empty after trimming changes nothing.
                label = label.Trim();
                if(label.Length == 0)
                {
                    return;
                }
                if (String.IsNullOrEmpty(CompositeLabel))
                {
                        CompositeLabel = label;
                }
                else
                {
                    if(!CompositeLabel.Contains(label)) //Could have a complex clause, for example 'X.insult@dignity' AND 'X.insult.dignity', so not an exact match
                    {
                        CompositeLabel = String.Format("{0}@@@{1}", CompositeLabel, label);
                    }
                    else
                    {
                        // Contains only proves a substring match, so the label is compared against
                        // each whole "@@@" part: with CompositeLabel "X.insult@dignity", adding
                        // "insult" finds no equal part and gives "X.insult@dignity@@@insult",
                        // while adding "X.insult@dignity" again leaves it unchanged.
                        String[] split = CompositeLabel.Split(new String[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries);
                        Int32 n = Array.IndexOf(split, label);
                        if(n == -1)
                        {
                            CompositeLabel = String.Format("{0}@@@{1}", CompositeLabel, label);
                        }
                    }  
                }
            }

           /// <summary>
           /// Extracts the actual label from the ISO language list given an ISO language name and an "assumed" ISO language name
           /// The assumed ISO language name is the language you are assuming the client is working in if you can't find the language they asked for
           /// </summary>
            public static string GetLabel(List<TextInLanguage> FullNameList, string isoLanguageName, string fallbackIsoLanguageName)
            {
                if(FullNameList == null || FullNameList.Count == 0)
                {
                    return "";
                }
                
                //Search for the "requested" language
                foreach (TextInLanguage t in FullNameList)
                {
                    // Comparison is exact and case-sensitive, and the first entry with a matching
                    // name wins, so later duplicates are never returned.
                    if (t.IsoLanguageName == isoLanguageName)
                    {
                        return t.CompositeLabel;
                    }
                }
                
                //If not found then fall back to the assumed language
                if(String.IsNullOrEmpty(fallbackIsoLanguageName))
                {
                    return "";
                }
                
                foreach (TextInLanguage t in FullNameList)
                {
                    if (t.IsoLanguageName == fallbackIsoLanguageName)
                    {
                        return t.CompositeLabel;
                    }
                }
                return "";
                
            }
           /// <summary>
           /// Saves the TextInLanguage object in the Charity XML format
           /// </summary>
            public void SaveToCharityXML(XmlWriter xw)
            {
                xw.WriteStartElement("Tag");
                // The language is folded into the attribute name, so "fr-FR" gives
                // Name="Legacy:Label\fr-FR" with a single backslash.
                xw.WriteAttributeString("Name", String.Format("Legacy:Label\\{0}", IsoLanguageName));
                xw.WriteAttributeString("Value", CompositeLabel);
                xw.WriteEndElement();
            }
 
            public void SaveToXML(System.Xml.XmlWriter xw)
            {
                xw.WriteStartElement("Name");
                xw.WriteAttributeString("Language", IsoLanguageName);
                xw.WriteAttributeString("Label", CompositeLabel);
                xw.WriteEndElement();
            }

            public static TextInLanguage LoadFromXML(XmlNode node)
            {
                // The constructor values "en-US" and "test" remain whenever the node lacks a
                // Language or Label attribute; other attributes are ignored and the element name
                // is not checked.
                TextInLanguage t = new TextInLanguage("en-US", "test");
                foreach (XmlAttribute xa in node.Attributes)
                {
                    switch (xa.Name)
                    {
                        case "Language":
                            t.IsoLanguageName = xa.Value;
                            break;
                        case "Label":
                            t.CompositeLabel = xa.Value;
                            break;
                        default:
                            break;
                    }
                }
                return t;
            }

            public void SaveToBinary(BinaryWriter bw, int version)
            {
                // LoadFromBinary reads the label first and the language second, so this write
                // order must stay in step with it.
                bw.Write(CompositeLabel);
                bw.Write(IsoLanguageName);
            }

            public void LoadFromBinary(BinaryReader br, int version)
            {
                CompositeLabel = br.ReadString();
                IsoLanguageName = br.ReadString();
            }
        }
} //Namespace Brevity
