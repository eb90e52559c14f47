/*
 * Represents a video token whose links to senses and partemes are read from tag relations, and
 * moves it to and from XML and binary streams. XML loading first reads attributes, then walks
 * child elements until an end tag, gathering single tags in a list that is attached only after
 * both passes. Binary saving writes the common token fields then the tags, and loading reads them
 * back in the same order through the parent model's tag handler. Copying goes through the token
 * base, and comparison goes by ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;

namespace Brevity
    {
    //-----------------------------------------------------------------------------
    /// <summary>
    /// A Video provides illustrative content to one or more Senses, and sometimes
    /// to an entire Parteme.
    /// 
    /// Both content graphical (shown on screen) content and text content (sub-titles) 
    /// are provided by Video.
    /// 
    /// A Video can be linked to multiple Senses, just like a Flag or a Shirt.
    /// 
    /// Unlike Flag and Shirt, which are iconic with localized variants,
    /// Video is primarily locale-specific from the start, which is what makes
    /// video and text grouped together.
    /// </summary>
    public class Video : Token, IComparable<Video>
        {
        public int SenseCount
            {
            // Counts the senses linked through the VideoOf relation, calling GetLinkedTokenList on
            // every read.
            get { return GetLinkedTokenList(TagRelationEnum.VideoOf).Count; }
            }

        public int PartemeCount
            {
            get { return GetLinkedTokenList(TagRelationEnum.VideoOfParteme).Count; }
            }

        /// <summary>
        /// The first linked sense is taken as the default; with no VideoOf links the result is
        /// null.
        /// </summary>
        public Sense? DefaultSense
            {
            get
                {
                List<Token> senseList = GetLinkedTokenList(TagRelationEnum.VideoOf);

                if (senseList.Count > 0)
                    {
                    // Each VideoOf link must be a Sense, or this cast throws.
                    return (Sense)senseList[0]!;
                    }

                return null;
                }
            }

        public Parteme? DefaultParteme
            {
            get
                {
                List<Token> partemeList = GetLinkedTokenList(TagRelationEnum.VideoOfParteme);

                if (partemeList.Count > 0)
                    {
                    return (Parteme)partemeList[0]!;
                    }

                return null;
                }
            }


        //-----------------------------------------------------------------------------
        public Video(int id)
            : this(id, null)
            {
            }

        //-----------------------------------------------------------------------------
        public Video(int id, LanguageModel? model)
            : base()
            {
            ID = id;
            // The model may be null, as with the one-argument constructor; LoadFromBinary then
            // cannot run, since it reads tags through ParentModel.
            ParentModel = model;
            }

        //-----------------------------------------------------------------------------
        #region Save To XML
        //-----------------------------------------------------------------------------
        public void SaveToXML(XmlWriter xw, SerializationContext context)
            {
            // Verbose output names the element "Video", compact output "V".
            if (context.UseVerboseNames)
                {
                xw.WriteStartElement("Video");
                }
            else
                {
                xw.WriteStartElement("V");
                }

            // Common token fields go out before the tag group, and the tag group is written only
            // when tags exist.
            SaveCommonToXML(xw, context);

            if (TagCount > 0)
                {
                TagBoss.SaveTagsGroupToXML(xw, Tags, context);
                }

            xw.WriteEndElement();
            }
        #endregion
        //-----------------------------------------------------------------------------
        #region Load From XML
        //-----------------------------------------------------------------------------
        public static Video LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
            {
            // The video starts with ID 0 and no parent model; the ID is replaced only if an ID
            // attribute is present, and the model argument is used only to parse tags.
            Video video = new Video(0);

            try
                {
                // Tags from the "Ts" attribute and from single "T" children are collected here and
                // attached in one step at the end.
                List<Tag> tagList = new List<Tag>();

                // Captured before the attribute loop, because MoveToNextAttribute moves the reader
                // onto attribute nodes, where IsEmptyElement no longer describes the element.
                bool nodeIsEmpty = xr.IsEmptyElement;

                string key;

                //-----------------------------------------------------------------------------
                // Load Video attributes, if any.
                //-----------------------------------------------------------------------------
                while (xr.MoveToNextAttribute())
                    {
                    key = xr.Name;

                    switch (key)
                        {
                        case ("ID"):
                            video.ID = Convert.ToInt32(xr.Value);
                            break;

                        case ("Label"):
                        case ("L"):
                            video.SafetyLabel = xr.Value;
                            break;

                        case ("Flags"):
                        case ("F"):
                            // Flags are OR-ed into the existing bits rather than replacing them;
                            // for example "6" sets the bits for 2 and 4.
                            video.Flags |= (TokenFlagsEnum)Convert.ToUInt32(xr.Value);
                            break;

                        case ("Tags"):
                        case ("Ts"):
                            // The attribute holds a comma-separated list, so "a,b" gives two tag
                            // fields, each parsed as a composite tag.
                            string[] ts = xr.Value.Split(',');
                            for (int index = 0; index < ts.Length; index++)
                                {
                                string tagField = ts[index];
                                Tag tag = model.TagBoss.LoadTagFromXMLAttributeComposite(tagField, TagTypeEnum.Generic, context);
                                tagList.Add(tag);
                                }
                            break;

                        default:
                            break;
                        }

                    }

                //-----------------------------------------------------------------------------
                // Load Video child elements, if any.
                //-----------------------------------------------------------------------------
                while (!nodeIsEmpty && xr.Read())
                    {
                    switch (xr.NodeType)
                        {
                        case (XmlNodeType.Element):
                            {
                            key = xr.Name;

                            switch (key)
                                {
                                case ("Tags"):
                                case ("Ts"):
                                    // A "Ts" child assigns the whole Tags collection at once.
                                    video.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                                    break;

                                case ("Tag"):
                                case ("T"):
                                    Tag tag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                                    tagList.Add(tag);
                                    break;

                                default:
                                    break;
                                }

                            break;
                            }
                        case (XmlNodeType.EndElement):
                            // The first end tag seen here is treated as the Video's closing tag
                            // and stops the loop; an empty Video element skips the loop entirely.
                            nodeIsEmpty = true; // Exit condition
                            break;

                        default:
                            break;
                        }
                    }

                //-----------------------------------------------------------------------------
                if (tagList.Count > 0)
                    {
                    // This runs after both passes, so attribute tags and single-tag children are
                    // merged onto whatever a "Ts" child already set.
                    video.AddTagsBlindly(tagList);
                    }
                }
            catch
                {
                // Any failure while loading prints the video ID read so far and the XML line
                // number, then throws a new, plain Exception.
                Console.WriteLine(string.Format("Video: {0}\r\nXML Line: {1}",
                video.ID,
                  xr.LineNumber));
                throw new Exception();
                }

            return video;
            }
        #endregion
        //-----------------------------------------------------------------------------
        #region Save To Binary
        //-----------------------------------------------------------------------------
        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
            {
            // Fields are written common part first, then tags; LoadFromBinary reads in the same
            // order, so the two must change together.
            SaveCommonToBinary(bw, version, context);
            TagBoss.SaveTagsToBinary(bw, version, Tags, context);
            }
        #endregion
        //-----------------------------------------------------------------------------
        #region Load From Binary
        //-----------------------------------------------------------------------------
        public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
            {
            LoadCommonFromBinary(br, version, context);

            // ParentModel must be set here, unlike in LoadFromXML, because tags are read through
            // the model's TagBoss.
            Tags = ParentModel!.TagBoss.LoadTagsFromBinary(br, version, context);
            }
        #endregion
        //-----------------------------------------------------------------------------

        /// <summary>
        /// As opposed to making a deep-copy, which also imports words, this is 
        /// a more restricted copying.
        /// </summary>
        /// <param name="video">The video to import data from.</param>
        /// <param name="tagInclusionList">List of tags, or label groups, to include into the target video.</param>
        /// <param name="tagExclusionList">List of tags, or label groups, to  not be overwritten in the target video.</param>
        public void ImportNewVideoInfo(Video video,
        List<Tag>? tagExclusionList, List<Tag>? tagInclusionList)
            {
            ImportNewTokenInfo(video, tagExclusionList, tagInclusionList);
            }

        //-----------------------------------------------------------------------------
        public new Video MakeCopy()
            {
            // The copy keeps this video's ID and parent model, then takes the remaining token data
            // from this video.
            Video video = new Video(ID, ParentModel);
            video.CopyFromVideo(this, true);
            return video;
            }

        //-----------------------------------------------------------------------------
        public void CopyFromVideo(Video? sourceVideo, bool copySenses)
            {
            Video thisVideo = this;
            thisVideo.CopyFromToken(sourceVideo);
            }

        //-----------------------------------------------------------------------------

        public int CompareTo(Video? video)
            {
            // Orders videos by ascending ID only, so two videos with equal IDs compare as 0
            // whatever their labels.
            if (ID < video!.ID)
                {
                return -1;
                }
            else if (ID > video!.ID)
                {
                return 1;
                }

            return 0;
            }

        //-----------------------------------------------------------------------------
        public override string ToString()
            {
            // The ID is zero-padded to at least five digits: ID 42 with label "cat" gives "00042
            // cat"; longer IDs are not cut.
            return string.Format("{0:00000} {1}", ID, SafetyLabel);
            }
        }
    }
