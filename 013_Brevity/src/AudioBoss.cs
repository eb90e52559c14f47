using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;


namespace Brevity
{
    /// <summary>
    /// This class will manage all aspects of Audio for a LanguageModel.  This includes
    /// maintaining the Audio list and Audio dictionary, and all loading, storage,
    /// serialization and de-serialization of Audio.
    /// </summary>
    public class AudioBoss : TokenBoss
    {
        // =============================== INSTANCING ===========================


        public List<Audio> AudioList { get; set; }  // The main reservoir of Audio records


        public int AudioCount
            {
            get {return AudioList.Count;}
            }


        public int MarkedAudioCount
            {
            get {
                int n=0;

                foreach(Audio t in this) if(t.IsMarked) ++n;

                return n;
                }
            }


        public override int TokenCount
            {
            get {return AudioCount;}
            }


        // ============================ CONSTRUCTORS =======================

        public AudioBoss(LanguageModel parentModel)
            {
            this.ParentModel=parentModel;

            AudioList=new List<Audio>(10000);
            }



        // ============================= ENUMERATION ============================

        public IEnumerator<Audio> GetEnumerator()
            {
            foreach(Audio t in AudioList) yield return t;
            }



        public override IEnumerator<Token> GetTokenEnumerator()
        {
            foreach (Audio audio in AudioList) yield return audio;
        }       



         public override List<Token> GetTokenList()
            {
            List<Token> TL;

            TL=new List<Token>(AudioCount);

            foreach(Audio t in AudioList) TL.Add(t);

            return TL;
            }



        // ============================= LOOK UP ================================

        public Audio GetAudio(int audioID)
            // Given a audio ID, look up in the dictionary and return a reference to the
            // Audio object.
            {
            // The binary search needs AudioList sorted by ID; every path that appends without
            // sorting must sort before lookups.
            return AudioList.BinaryIdSearch(audioID);            
            }



        public override Token GetToken(int tokenID)
            // This allows Brevity to use Audio as a general Token type with generic properties
            // and methods, but have polymorphic properties/methods handled correctly for
            // the differing Audio types.
            {
            return GetAudio(tokenID);
            }



        // =========================== OBJECT CREATION AND MODIFICATION===========================

        public Audio AddAudio()
            // Create a new Audio object and add it to this AudioBoss and its model.
            {
            Audio audio;

            audio=new Audio(-1, ParentModel);

            // The ID always starts at -1 here, so this branch always runs. The new ID is one past
            // the last element's ID, for example last ID 57 gives 58, which stays unique only
            // while the list is sorted.
            if(audio.ID < 0) {
                // Use ID assignment based on AudioCount.
                if(AudioCount == 0) audio.ID = 1;
                else audio.ID = AudioList[AudioList.Count-1].ID+1;

                AudioList.Add(audio);
                }

            return audio;
            }



        public void AddAudio(Audio audio)
            {
            AudioList.Add(audio);

            audio.ParentModel=ParentModel;

            // A full sort happens only when the new ID is below its predecessor's, so appending in
            // ascending order keeps additions cheap.
            if(AudioList.Count>1 && AudioList[AudioList.Count-2].ID>audio.ID) AudioList.Sort();
            }



        /// <summary>
        /// Appends with no sort and no duplicate check; the caller must sort before any GetAudio
        /// lookup.
        /// </summary>
        public void AddAudioBlindly(Audio audio)
            {
            AudioList.Add(audio);
            audio.ParentModel=ParentModel;
            }



        public void RemoveAudio(Audio audio)
            {
            AudioList.Remove(audio);
            }



        // ============================ SERIALIZATION  ===============================


        public override void SaveToXML(string path, int version, SerializationContext context)
            {
            XmlWriterSettings xws;


            xws=context.GetXMLWriterSettings();

            using(XmlWriter xw=XmlWriter.Create(path, xws))
                {
                SaveToXML(xw, version, context);
                }
            }



        public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
            {
            bool savedUseTagKeys;


            // Tag keys are switched off for this save and restored afterwards, so the
            // SaveKeysToXML branch below never runs here.
            savedUseTagKeys=context.UseKeysForTags;
            context.UseKeysForTags=false;

            xw.WriteStartElement("Audios");

            xw.WriteAttributeString("Storage", context.StorageMethod.ToString());

            if(context.UseKeysForTags) ParentModel.TagBoss.SaveKeysToXML(xw, context);

            foreach(Audio audio in AudioList)  {
                // This XML save uses only IncludeUnflaggedTokens, while the binary save counts
                // entries with SkipUnflaggedTokens.
                if(context.IncludeUnflaggedTokens || audio.IsFlagged) audio.SaveToXML(xw, context);
                }

            xw.WriteEndElement();

            context.UseKeysForTags=savedUseTagKeys;   // Restore original setting
            }



        public override void Load(string path, SerializationContext context)
            {
            string extension;

            // Any extension other than .xml is read as binary with no minimum version.
            extension=Path.GetExtension(path).ToLower();
            if(extension==".xml") this.LoadFromXML(path,context);
            else LoadFromBinary(path,0,context);
            }



        public override void LoadFromXML(string path, SerializationContext context)
            {
            XmlTextReader xr;

            if(!File.Exists(path)) return;

            xr=new XmlTextReader(path);

            LoadFromXML(xr, context);

            xr.Close();
            }



        public void LoadFromXML(XmlTextReader xr, SerializationContext context)
            {
            bool empty;

            empty=xr.IsEmptyElement;

            // Tag keys belong to the file being read, so keys left from an earlier load must not
            // resolve Lookup entries here.
            ParentModel.TagBoss.ClearKeyDictionary();

            // Read runs before the empty test, so the reader first moves past the root start tag;
            // the first EndElement reached at this level ends the loop.
            while(xr.Read()&&!empty)
            {
            switch(xr.NodeType)
               {
               case XmlNodeType.Element:

                   switch(xr.Name)
                      {
                      case "Audio":
                      case "A":
                          AddAudioBlindly(Audio.LoadFromXML(xr, ParentModel, context));
                          break;

                      case "Lookup":
                      case "L":
                          ParentModel.TagBoss.LoadKeyFromXML(xr);
                          break;
                      default:
                          break;
                      }

                   break;

               case XmlNodeType.EndElement:

               empty=true;
               break;
               }

             }       // while more stuff

            AudioList.TrimExcess();
            // AddAudioBlindly appends in file order; sorting here restores the order GetAudio
            // relies on.
            AudioList.Sort();  // make sure the Audio are in order

            UpdateReferences();

            // Check for duplication.
            // The list is sorted, so if a consecutive ID is exactly the same that means it's
            // a duplicated Audio.

            for(int i=1; i<AudioList.Count; i++) {
                if(AudioList[i].ID == AudioList[i-1].ID)
                    {
                    Console.WriteLine("Duplicate Audio ID "+AudioList[i].ID.ToString(),"Dana");
                    // Only the first duplicate ID is reported, and scanning stops there, after
                    // references have already been updated.
                    return ;  // a serious problem that must be fixed by the developer!
                    }
                }
            }



        public override void SaveToBinary(string path, int version, SerializationContext context)
            {
            FileStream fsout;
            BinaryWriter bw;

            fsout=File.Create(path);
            bw=new BinaryWriter(fsout, context.StringEncoding);

            this.SaveToBinary(bw, version, context);

            bw.Close();
            fsout.Close();
            }



        public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
            {
            Audio audio;
            int           n;

            n=AudioList.Count;

            // The count written must equal the records that follow, or the reader loses its place.
            // Counting uses SkipUnflaggedTokens, but the write loop filters on
            // IncludeUnflaggedTokens.
            if(context.SkipUnflaggedTokens)
                {
                n=0;
                foreach(Audio t in AudioList)
                    if(t.IsFlagged) ++n;
                }

            // The layout is version, count, key flag, optional keys, then records; LoadFromBinary
            // reads it in this order.
            bw.Write(version);
            bw.Write(n);

            bw.Write(context.UseKeysForTags);     // Flag tells reader whether or not to expect keys
            if(context.UseKeysForTags) ParentModel.TagBoss.SaveKeysToBinary(bw, version);

            for(int i=0;i<AudioList.Count;i++)   {
                audio=AudioList[i];
                if(context.IncludeUnflaggedTokens || audio.IsFlagged) audio.SaveToBinary(bw, version, context);
                }
            }



        public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
          // This method loads in the Audio file, and the Audio are sorted by ID number.
          {
          using(FileStream fs=File.OpenRead(path))
          using(BinaryReader br=new BinaryReader(fs))
              {
              LoadFromBinary(br, minimumVersion, context);
              }
          }



          public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
              {
              int AuCount, i, version;
              Audio audio;
              bool useKeys;

              version=br.ReadInt32();

              // A version below the minimum leaves the list unchanged and reports only on the
              // console.
              if(version<minimumVersion)
                  {
                  Console.WriteLine("Audio file version number below minimum");
                  return;  // invalide version
                  }

              AuCount=br.ReadInt32();   // how many Audio are in the list?

              useKeys=br.ReadBoolean();
              ParentModel.TagBoss.ClearKeyDictionary();
              if(useKeys) ParentModel.TagBoss.LoadKeysFromBinary(br, version);

              // Sets capacity before appending to avoid regrowth. Entries already in the list are
              // kept and the new records are appended after them.
              AudioList.Capacity=AudioList.Count+AuCount;

              for(i=0;i<AuCount;i++)
                  {
                  audio=new Audio(0, ParentModel);
                  audio.LoadFromBinary(br, version, context);
                  AddAudioBlindly(audio);
                  }

              AudioList.TrimExcess();
              // Records are appended blindly, so this sort restores ID order for lookups.
              // UpdateReferences is not called here, unlike the XML load.
              AudioList.Sort();
              }




        public override void ImportFromXML(string path,
                                           List<Tag> tagExclusionList,
                                           List<Tag> tagInclusionList,
                                           bool onlyMarkedTokens,
                                           SerializationContext context)
        // This function will add Audio from another LMModel XML files and add them to the first
        // Audio without any attempt to  resolve link issues.  This will require that the
        // UpdateReferences() function be called after all the merges are complete.
        {
            Audio audio, existingAudio;
            bool addNewTokens;

            if(context==null) context=new SerializationContext();

            // Always false, so only audio that already exists receives imported data; new IDs are
            // dropped.
            addNewTokens=false;

            if(!File.Exists(path))
                {
                Console.WriteLine("Cannot find XML file "+path);
                return;
                }

            XmlTextReader xr=new XmlTextReader(path);

            while(xr.Read())
                {
                if(xr.NodeType==XmlNodeType.Element)    
                    {
                    string at=xr.Name;
                    if(at=="Audio" || at=="A")
                        {

                        audio = Audio.LoadFromXML(xr, this.ParentModel, context);

                        // Looks the audio up by the ID read from the file, relying on AudioList
                        // being sorted.
                        existingAudio=GetAudio(audio.ID);
                        if(existingAudio==null)
                            {
                            if(addNewTokens) AddAudio(audio);   // Does nothing if flags say not to.
                            }
                        else
                            {
                            // When onlyMarkedTokens is set, only existing audio that is marked is
                            // updated.
                            if(!onlyMarkedTokens || existingAudio.IsMarked)
                                existingAudio.ImportNewAudioInfo(audio, tagExclusionList, tagInclusionList);
                            }
                        }
                    }
                }

            xr.Close();
            }



        public override void UpdateReferences()
        // call this method when the tag and audio data has been completely loaded.
            {
            // References are built only when the TagBoss has them enabled, and only after all
            // audio and tags are loaded.
            if(!ParentModel.TagBoss.UseReferences) return;   // do nothing if this is currently disabled

            if(this.AudioCount == 0) return;   // nothing in the list

            foreach(Audio t in AudioList) {
                t.AddReferences(TagReferenceType.Audio);
                }
            }



        public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
            {
            SenseBoss sb;

            sb=ParentModel.SenseBoss;

            // Clears the mark on every audio, or only on marked ones when checkMarkedOnly is set;
            // removeMissing is not used.
            foreach(Audio audio in AudioList)   {
                if(!checkMarkedOnly || audio.IsMarked)   {
                    audio.IsMarked=false;
                    }
                }

            HasPlaceholders=false;
            }


        public override void Clear()
            {
            this.AudioList.Clear();
            }



        public override void Normalize()
            {
            foreach(Audio audio in AudioList)  {
                audio.Normalize();
                }
            }


        public void ReciprocateAudioLinks()
            {
            foreach(Audio audio in AudioList)  {

                }
            }


    }

}
