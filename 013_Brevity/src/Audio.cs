/*
 * Represents one audio token in a language model, with counts and defaults derived from the senses
 * and partemes it is linked to. It also reads and writes itself as XML or binary, copies its token
 * fields and orders by ID. XML loading works on a reader placed on the audio element and collects
 * loose tags in a list that is attached at the end. The binary loader relies on ParentModel being
 * set so that tags can be read through its TagBoss.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;


namespace Brevity
{
    /// <summary>
    /// This is the full definition of an Audio instance.
    /// </summary>
    public class Audio : Token, IComparable<Audio>
    {
        // =================================== DERIVED PROPERTIES ==================================

        public int SenseCount
            {
            get {return GetLinkedTokenList(TagRelationEnum.AudioOf).Count;}
            }


        public int PartemeCount
            {
            get {return GetLinkedTokenList(TagRelationEnum.AudioOfParteme).Count;}
            }


        public Sense DefaultSense
            {
            get {
                List<Token> LTL;

                LTL=GetLinkedTokenList(TagRelationEnum.AudioOf);
                // The first linked token is the default; it is cast directly, so a linked token
                // that is not a Sense throws InvalidCastException.
                if(LTL.Count>0) return (Sense)LTL[0];

                return null;
                }
            }


        public Parteme DefaultParteme
            {
            get {
                List<Token> LTL;

                LTL=GetLinkedTokenList(TagRelationEnum.AudioOfParteme);
                if(LTL.Count>0) return (Parteme)LTL[0];

                return null;
                }
            }


        // =================================== CONSTRUCTORS  =======================================

        public Audio(int id) : this(id,null)
            {
            }

        /// <summary>
        /// ParentModel may be null here, which the binary loader cannot tolerate.
        /// </summary>
        public Audio(int id, LanguageModel model)
            {
            // simple constructor, most of the properties are already declared and instantiated.

            this.ID=id;
            this.ParentModel=model;
            }


        // ================================= INSTANCE METHODS ============================================


        // *************************************** SERIALIZATION ***********************************


        public void SaveToXML(XmlWriter xw, SerializationContext context)
            {
            // The short element name keeps files compact; the loader accepts both spellings.
            if (context.UseVerboseNames) xw.WriteStartElement("Audio");
            else xw.WriteStartElement("A");

            SaveCommonToXML(xw, context);

            // optionally add all the tags
            if (TagCount>0) TagBoss.SaveTagsGroupToXML(xw, Tags, context);

            xw.WriteEndElement();   // Audio
            }


        public static Audio LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
            {
            Audio audio;
            string k;
            List<Sense> senseList;
            List<Tag> tagList;
            bool empty;

            audio=new Audio(0);

            try {
                senseList=new List<Sense>();
                tagList=new List<Tag>();

                // Captured before moving through attributes, because IsEmptyElement reports on the
                // current node and is false once the reader sits on an attribute.
                empty=xr.IsEmptyElement;

                while(xr.MoveToNextAttribute())
                {
                k=xr.Name;
                switch(k)
                    {
                    case "ID":
                        audio.ID=Convert.ToInt32(xr.Value);
                        break;

                    case "Label":
                    case "L":
                        audio.SafetyLabel=xr.Value;
                        break;

                    case "Flags":
                    case "F":
                        // OR-ed into the existing flags, so a flag set before loading stays set.
                        audio.Flags|=(TokenFlagsEnum)Convert.ToUInt32(xr.Value);
                        break;

                    case "Tags":
                    case "Ts":
                        // The attribute holds comma-separated composite tags, for example "a,b"
                        // yields two tags.
                        var compositeTags = xr.Value.Split(',');
                        foreach (var compositeTag in compositeTags)
                            {
                            var tag = model.TagBoss.LoadTagFromXMLAttributeComposite(compositeTag, TagTypeEnum.Generic, context);
                            tagList.Add(tag);
                            }
                        break;

                    }   // switch
                }   // while attributes

                // Reads child nodes until the first EndElement, which is taken as the close of
                // this audio element; a self-closing element skips the loop entirely.
                while(!empty&&xr.Read())
                    {
                    switch(xr.NodeType)
                    {
                    case XmlNodeType.Element:

                        k=xr.Name;
                        switch(k)
                          {
                        case "Tags":
                        case "Ts":
                            audio.Tags=model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                            break;

                        case "Tag":
                        case "T":
                            var tag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                            tagList.Add(tag);
                            break;

                          }

                    break;

                        case XmlNodeType.EndElement:

                        // Reuses the empty flag to end the loop after the closing tag.
                        empty=true;
                        break;
                    }   // switch
                }   // while more elements.

                // Tags gathered from attributes and Tag elements are added together after parsing.
                if(tagList.Count>0) audio.AddTagsBlindly(tagList);
            }
            catch {
                // Any failure is rethrown with the ID and XML line; the ID is still 0 if the ID
                // attribute had not been read yet.
                throw new Exception(string.Format("Failed to load Audio: {0}\r\nXML Line: {1}", audio.ID, xr.LineNumber));
               }

            return audio;
            }


        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
            {
            // Common fields are written before tags, and LoadFromBinary reads them in the same
            // order, so both must change together.
            SaveCommonToBinary(bw, version, context);

            TagBoss.SaveTagsToBinary(bw, version, Tags, context);
            }


        public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
          {
          LoadCommonFromBinary(br, version, context);

          Tags=ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
          }


          public void ImportNewAudioInfo(Audio audio, List<Tag> tagExclusionList, List<Tag> tagInclusionList)
            // Import the fields from the inputAudio AS ARE into the destination Audio, unless,
            // those fields are at their default values, in which case the source version can't
            // overwrite what is in the destination audio.
          {

          ImportNewTokenInfo(audio, tagExclusionList, tagInclusionList);
          }


        public Audio MakeCopy()
            {
            Audio audio;

            audio=new Audio(this.ID,this.ParentModel);
            // The copy gets the same ID and model, so it sorts and looks up as the original does.
            audio.CopyFromAudio(this, true);

            return audio;
            }


        public void CopyFromAudio(Audio sourceAudio, bool copySenses)
        {
            Audio thisAudio = this;

            thisAudio.CopyFromToken(sourceAudio);
        }



        // ********************* SORT ORDER ********************************


        public int CompareTo(Audio audio)
            // This allows objects to sort themselves by ID
            {
            // Orders by ascending ID: comparing ID 5 with ID 12 gives -1. A null argument throws
            // NullReferenceException.
            if(this.ID<audio.ID) return -1;
            if(this.ID>audio.ID) return +1;
            return 0;
            }



        public override string ToString()
            {
            // The ID is zero-padded to five digits, so ID 42 labelled "x" gives "00042 x"; larger
            // IDs print in full.
            return string.Format("{0:00000} {1}", ID, SafetyLabel);
            }

        }   // Audio class





}
