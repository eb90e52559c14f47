/*
 * Keeps images in a size-limited cache that is stored through the DataManager record framework.
 * ImageCacheManager turns an id, two indexes and a pixel size into a text key and passes it to its
 * root ImageCacheFolder. The folder looks up or adds an ImageCacheRecord for that key and then
 * reorders it with SetOrderOf. Each record holds its image in alternate stream 0, uncompressed.
 * Records and folders write a one-byte version after their base data, and folders also write their
 * item limit. GetImage and SetImage return null or false until Open has set the cache folder.
 */
using DataManager;
using PelteMex.Atom.Render;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace PelteMex.LWData
{
    public class ImageCacheRecord : DataRecord
    {
        private const byte _currentVersion = 1;

        /// <summary>
        /// Alternate stream slot holding the image bytes; both the getter and the setter below use
        /// the same slot.
        /// </summary>
        private const int IMAGE_STREAM_INDEX = 0;

        public ImageCacheRecord() :
            this(null)
        { }

        public ImageCacheRecord(string name) :
            base(name)
        {
        }

        public IImage InternalGetImage()
        {
            DataRecord.AltStream stream = GetAltStream(IMAGE_STREAM_INDEX);
            // A missing stream means no image was saved for this record, so nothing is loaded.
            if (stream == null)
                return null;
            return stream.LoadImage();
        }

        public bool InternalSetImage(IImage image)
        {
            if (image == null)
                return false;
            // The image is written with no tag and no compression; an exception thrown while
            // saving becomes a false result instead of propagating.
            return SaveSpecificAltStream(IMAGE_STREAM_INDEX, (writer, tag) =>
            {
                try
                {
                    return image.SaveImage(writer, false);
                }
                catch { return false; }
            }, null, RecordCompressionEnum.None);
        }

        public override int ObjectTypeID
        {
            // Must match case 3000 in ImageCacheManager.CreateRecord, or records of this type are
            // not recreated on load.
            get => 3000;
        }

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            if (!(srcRecord is ImageCacheRecord))
                return false;
            if (!base.CopyOrClone(srcRecord, bCopy))
                return false;
            return true;
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (!base.ReadData(reader))
                return false;
            // The version byte is read to keep the reader aligned with WriteData but is not
            // otherwise checked.
            byte version = reader.ReadByte();
            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (!base.WriteData(writer))
                return false;

            writer.Write(_currentVersion);
            return true;
        }
    }

    public class ImageCacheFolder : SortedDataFolder
    {
        private const byte _currentVersion = 1;

        /// <summary>
        /// Zero or less turns off the item limit in OnAdd.
        /// </summary>
        private int _maxItems;

        public ImageCacheFolder(string name) : 
            this(name, 0)
        { }

        public ImageCacheFolder(string name, int maxItems) :
            base(name)
        {
            _maxItems = maxItems;
        }

        public IImage InternalGetImage(string key)
        {
            ImageCacheRecord record = GetRecord(key) as ImageCacheRecord;
            if (record == null)
                return null;
            // A hit reorders the record before its image is loaded, so reads also affect which
            // record OnAdd removes.
            MoveToFront(record);
            return record.InternalGetImage();
        }

        public bool InternalSetImage(string key, IImage img)
        {
            if (img == null)
                return false;

            ImageCacheRecord record = GetRecord(key) as ImageCacheRecord;
            if (record == null)
            {
                record = new ImageCacheRecord(key);
                // A null result from Add means the record was not stored, so the image is not
                // saved.
                if (Add(record) == null)
                    return false;
                // Only a newly created record receives img; an existing record for the same key
                // keeps its old image and is just reordered.
                record.InternalSetImage(img);
            }
            MoveToFront(record);
            return true;
        }

        public override int ObjectTypeID
        {
            // Must match case 3001 in ImageCacheManager.CreateRecord.
            get => 3001;
        }

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            ImageCacheFolder srcObj = srcRecord as ImageCacheFolder;
            if (srcObj == null)
                return false;

            if (!base.CopyOrClone(srcObj, bCopy))
                return false;

            _maxItems = srcObj._maxItems;
            return true;
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (!base.ReadData(reader))
                return false;
            byte version = reader.ReadByte();
            // Read after the version byte, the same order WriteData writes them.
            _maxItems = reader.ReadInt32();
            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (!base.WriteData(writer))
                return false;
            
            writer.Write(_currentVersion);
            writer.Write(_maxItems);
            return true;
        }

        protected override void OnAdd(DataRecord record)
        {
            // Example: with _maxItems 1000 and Count 1000, the record at index 999 is removed
            // before the new one is added, so Count stays at 1000.
            if (_maxItems > 0 && Count >= _maxItems)
                Remove(this[Count - 1]);
            base.OnAdd(record);
        }

        private void MoveToFront(ImageCacheRecord record)
        {
            if (record == null)
                return;
            // Ordering is delegated to SetOrderOf with no reference record; the resulting order
            // decides which record sits last and is removed by OnAdd.
            SetOrderOf(record, null, true);
        }
    }

    public class ImageCacheManager : DataManager.DataManager
    {
        ImageCacheFolder _cacheFolder;

        public ImageCacheManager(ILogger<ImageCacheManager> logger) :
            base(logger)
        { }

        public IImage GetImage(string id, int imageIndex, int imageSubIndex, int width, int height)
        {
            if (_cacheFolder == null)
                return null;
            // Width and height are part of the key, so each size of the same image is cached as a
            // separate record.
            string key = GenerateKey(id, imageIndex, imageSubIndex, width, height);
            if (string.IsNullOrEmpty(key))
                return null;
            return _cacheFolder.InternalGetImage(key);
        }

        public bool SetImage(string id, int imageIndex, int imageSubIndex, IImage image)
        {
            if (_cacheFolder == null || string.IsNullOrEmpty(id) || image == null)
                return false;
            // The key uses the image's own dimensions, so a later GetImage finds it only when
            // asked for exactly that width and height.
            string key = GenerateKey(id, imageIndex, imageSubIndex, image.Width, image.Height);
            if (string.IsNullOrEmpty(key))
                return false;
            return _cacheFolder.InternalSetImage(key, image);
        }

        protected override DataRecord CreateRecord(int objectType)
        {
            switch (objectType)
            {
                case 3000:
                    return new ImageCacheRecord();
                case 3001:
                    return new ImageCacheFolder(null);
            }
            return base.CreateRecord(objectType);
        }

        protected override void Open(Stream fileStream, FileAccess fileAccess, bool validateLoad, int[] typesToLoad, bool created)
        {
            // Any earlier file is closed and the folder reference dropped first, so a failing
            // base.Open leaves no stale folder behind.
            Close();
            _cacheFolder = null;

            base.Open(fileStream, fileAccess, validateLoad, typesToLoad, created);

            // The root comes from CreateRootFolder when the file is new; if the loaded root is any
            // other type, opening fails with an exception.
            _cacheFolder = RootFolder as ImageCacheFolder;
            if (_cacheFolder == null)
                throw new InvalidOperationException("RootFolder is not a ImageCacheFolder");
        }

        public override void Close()
        {
            base.Close();
            _cacheFolder = null;
        }

        protected override DataFolder CreateRootFolder(DataManager.DataManager manager)
        {
            return new ImageCacheRootFolder(manager);
        }

        private string GenerateKey(string id, int imageIndex, int imageSubIndex, int width, int height)
        {
            // Example: id "a", index 2, sub index 3, size 64 by 32 gives "a::2:3::64::32"; a sub
            // index of 0 or less gives "a::2::64::32".
            if (imageSubIndex > 0)
                return id + "::" + imageIndex + ":" + imageSubIndex + "::" + width + "::" + height;
            else
                return id + "::" + imageIndex + "::" + width + "::" + height;
        }

        /// <summary>
        /// Root of each opened cache, capped at 1000 images and reporting object type 2 and the
        /// root folder record type instead of the folder's own values.
        /// </summary>
        private class ImageCacheRootFolder : ImageCacheFolder
        {
            private readonly DataManager.DataManager _dataManager;

            public override DataManager.DataManager DataManager => _dataManager;

            public override DataRecordType RecordType => DataRecordType.RootFolder;

            public override int ObjectTypeID => 2;

            public ImageCacheRootFolder(DataManager.DataManager dataManager) : 
                base("Root", 1000)
            {
                _dataManager = dataManager;
            }
        }
    }
}
