/*
 * Keeps the model's Video list sorted by ID so GetVideo and GetToken can binary-search it, and
 * reads and writes that list as XML or binary. Both loaders append each record with
 * AddVideoBlindly and then sort, so videos already in the list are kept and merged into the order.
 * Loading first clears the parent model's TagBoss key dictionary, which tag keys stored in the
 * file then refill. Saving writes only flagged videos unless the context includes unflagged ones,
 * and ImportFromXML only updates videos whose ID is already in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brevity
    {
    /// <summary>
    /// Manages the Video of a LanguageModel as AudioBoss manages its Audio: the Video list (sorted
    /// by ID for lookups), and its XML and binary serialization.
    /// </summary>
    public class VideoBoss : TokenBoss
        {
        public List<Video> VideoList { get; set; }

        public int VideoCount => VideoList.Count;

        public override int TokenCount => VideoCount;

        public VideoBoss(LanguageModel parentModel)
            {
            ParentModel = parentModel;
            VideoList = new List<Video>();
            }

        public IEnumerator<Video> GetEnumerator() => VideoList.GetEnumerator();

        /// <summary>
        /// An iterator over the live list, so changing VideoList while it runs makes the list's
        /// enumerator throw.
        /// </summary>
        public override IEnumerator<Token> GetTokenEnumerator()
            {
            foreach (Video video in VideoList) yield return video;
            }

        /// <summary>
        /// A copy typed as Token; adding to or removing from it leaves VideoList unchanged.
        /// </summary>
        public override List<Token> GetTokenList() => new List<Token>(VideoList);

        /// <summary>Binary search by ID; VideoList must be sorted.</summary>
        public Video GetVideo(int videoID) => VideoList.BinaryIdSearch(videoID);

        /// <summary>
        /// Goes through the same binary search, so it also needs VideoList sorted.
        /// </summary>
        public override Token GetToken(int tokenID) => GetVideo(tokenID);

        /// <summary>Appends with no sort; the caller sorts before any GetVideo lookup.</summary>
        public void AddVideoBlindly(Video video)
            {
            VideoList.Add(video);
            // Ties the video to this boss's model, including videos built while loading.
            video.ParentModel = ParentModel;
            }

        public override void SaveToXML(string path, int version, SerializationContext context)
            {
            using (XmlWriter xw = XmlWriter.Create(path, context.GetXMLWriterSettings()))
                {
                SaveToXML(xw, version, context);
                }
            }

        public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
            {
            xw.WriteStartElement("Videos");
            xw.WriteAttributeString("Storage", context.StorageMethod.ToString());
            foreach (Video video in VideoList)
                {
                // Must use the same test as SaveToBinary so that both formats hold the same set of
                // videos.
                if (context.IncludeUnflaggedTokens || video.IsFlagged) video.SaveToXML(xw, context);
                }
            xw.WriteEndElement();
            }

        public override void Load(string path, SerializationContext context)
            {
            // The extension is lowercased, so ".XML" also loads as XML. Any other extension loads
            // as binary with minimum version 0, which accepts every version.
            if (Path.GetExtension(path).ToLower() == ".xml") LoadFromXML(path, context);
            else LoadFromBinary(path, 0, context);
            }

        public override void LoadFromXML(string path, SerializationContext context)
            {
            // A missing file is not an error; the list stays as it was.
            if (!File.Exists(path)) return;
            using (XmlTextReader xr = new XmlTextReader(path))
                {
                LoadFromXML(xr, context);
                }
            }

        public void LoadFromXML(XmlTextReader xr, SerializationContext context)
            {
            // Taken before the first Read, while the reader stands on the start element. A
            // self-closing element stops the loop after one more read.
            bool empty = xr.IsEmptyElement;
            // Cleared so that keys from an earlier load cannot mix with this file's Lookup
            // entries.
            ParentModel.TagBoss.ClearKeyDictionary();

            while (xr.Read() && !empty)
                {
                if (xr.NodeType == XmlNodeType.Element)
                    {
                    // Both the long and the short element names are accepted.
                    if (xr.Name == "Video" || xr.Name == "V") AddVideoBlindly(Video.LoadFromXML(xr, ParentModel, context));
                    else if (xr.Name == "Lookup" || xr.Name == "L") ParentModel.TagBoss.LoadKeyFromXML(xr);
                    }
                else if (xr.NodeType == XmlNodeType.EndElement)
                    {
                    // The first end element reached here ends the loop.
                    empty = true;
                    }
                }

            VideoList.TrimExcess();
            // The file may list videos in any order and they are appended to existing ones, so
            // sorting restores the ID order GetVideo relies on.
            VideoList.Sort();
            // Adds tag references for the loaded videos, or does nothing when TagBoss does not use
            // references.
            UpdateReferences();
            }

        public override void SaveToBinary(string path, int version, SerializationContext context)
            {
            using (FileStream fs = File.Create(path))
            using (BinaryWriter bw = new BinaryWriter(fs, context.StringEncoding))
                {
                SaveToBinary(bw, version, context);
                }
            }

        public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
            {
            // Layout as AudioBoss: version, count, key flag, optional keys, then records.
            int n = 0;
            // The count goes out before the records, so it is worked out first with the same
            // filter as the writing loop; if the two differed, a reader would read the wrong
            // number of records.
            foreach (Video video in VideoList)
                {
                if (context.IncludeUnflaggedTokens || video.IsFlagged) ++n;
                }

            bw.Write(version);
            bw.Write(n);
            // This flag tells the reader whether a key block comes before the records.
            bw.Write(context.UseKeysForTags);
            if (context.UseKeysForTags) ParentModel.TagBoss.SaveKeysToBinary(bw, version);

            foreach (Video video in VideoList)
                {
                if (context.IncludeUnflaggedTokens || video.IsFlagged) video.SaveToBinary(bw, version, context);
                }
            }

        public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
            {
            using (FileStream fs = File.OpenRead(path))
            using (BinaryReader br = new BinaryReader(fs))
                {
                LoadFromBinary(br, minimumVersion, context);
                }
            }

        public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
            {
            int version = br.ReadInt32();
            // A file below the minimum version is skipped with only a console message. The stream
            // is left just after the version, and the list is unchanged.
            if (version < minimumVersion)
                {
                Console.WriteLine("Video file version number below minimum");
                return;
                }

            int count = br.ReadInt32();
            bool useKeys = br.ReadBoolean();
            // Keys are cleared even when the file carries none.
            ParentModel.TagBoss.ClearKeyDictionary();
            if (useKeys) ParentModel.TagBoss.LoadKeysFromBinary(br, version);

            // Sized for the existing videos plus the new ones; for example, 10 already loaded and
            // a count of 5 gives capacity 15.
            VideoList.Capacity = VideoList.Count + count;
            for (int i = 0; i < count; i++)
                {
                Video video = new Video(0, ParentModel);
                video.LoadFromBinary(br, version, context);
                AddVideoBlindly(video);
                }

            VideoList.Sort();
            }

        public override void ImportFromXML(string path, List<Tag> tagExclusionList, List<Tag> tagInclusionList,
                                           bool onlyMarkedTokens, SerializationContext context)
            {
            // As AudioBoss: only video already in the list receives the imported data.
            if (context == null) context = new SerializationContext();
            if (!File.Exists(path)) return;

            using (XmlTextReader xr = new XmlTextReader(path))
                {
                while (xr.Read())
                    {
                    if (xr.NodeType != XmlNodeType.Element || (xr.Name != "Video" && xr.Name != "V")) continue;

                    Video video = Video.LoadFromXML(xr, ParentModel, context);
                    // Matches by the imported video's ID, which needs VideoList sorted. Imported
                    // videos with no match are dropped.
                    Video existingVideo = GetVideo(video.ID);
                    if (existingVideo != null && (!onlyMarkedTokens || existingVideo.IsMarked))
                        existingVideo.ImportNewVideoInfo(video, tagExclusionList, tagInclusionList);
                    }
                }
            }

        public override void UpdateReferences()
            {
            if (!ParentModel.TagBoss.UseReferences) return;

            foreach (Video video in VideoList)
                {
                video.AddReferences(TagReferenceType.Video);
                }
            }

        public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
            {
            foreach (Video video in VideoList)
                {
                // In both modes every video ends up unmarked, because with checkMarkedOnly set the
                // unmarked ones already are.
                if (!checkMarkedOnly || video.IsMarked) video.IsMarked = false;
                }

            HasPlaceholders = false;
            }

        public override void Clear()
            {
            VideoList.Clear();
            }

        public override void Normalize()
            {
            foreach (Video video in VideoList)
                {
                video.Normalize();
                }
            }

        /// <summary>Kept in step with AudioBoss.ReciprocateAudioLinks, which adds no links either.</summary>
        public void ReciprocateVideoLinks()
            {
            }
        }
    }
