/*
 * Keeps a symbol's image identifier and sense id, loads the symbol's native images when first
 * needed, and produces resized bitmaps from them on request. Native images are either passed to a
 * constructor or fetched through NativeImageFallback, from the media cache manager and then the
 * language manager. A parallel metadata array holds each image's size and frame count, and Load
 * can fill it from XML before any image exists. SetBitmap builds a bitmap through GetBitmap and
 * swaps it into the current snapshot, disposing the replaced one, and NextBitmap steps through
 * frames and images from that snapshot. One lock object guards the images, metadata, counts and
 * snapshot, while fallback loading and disposal of replaced objects happen outside it.
 */
using PelteMex.Atom.Render;
using Brevity;
using PelteMex.Core;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using ProjectSys;

namespace PelteMex.LWData
{
    public class SymbolReference : IDisposable
    {
        /// <summary>
        /// Per-image metadata: pixel size and frame count. It stays available when the images
        /// themselves are absent, as after Load from XML or in a Clone.
        /// </summary>
        private sealed class ImageInfo
        {
            public int Width;
            public int Height;
            public int NumFrames;

            public ImageInfo(int width, int height, int numFrames)
            {
                Width = width;
                Height = height;
                NumFrames = numFrames;
            }

            /// <summary>
            /// A null image leaves all three fields at zero, so an empty slot reads as a 0x0 image
            /// with no frames.
            /// </summary>
            public ImageInfo(IImage image)
            {
                if (image == null)
                {
                    return;
                }

                Width = image.Width;
                Height = image.Height;
                NumFrames = image.NumFrames;
            }

            /// <summary>
            /// True when either dimension is positive. For example, width 0 with height 5 is valid
            /// and width 3 with height 0 is valid, but 0 by 0 or two negatives are not.
            /// </summary>
            public bool IsNativeSizeValid()
            {
                if (Width <= 0)
                {
                    return Height > 0;
                }

                return true;
            }

            public ImageInfo Clone()
            {
                return new ImageInfo(Width, Height, NumFrames);
            }
        }

        /// <summary>
        /// Immutable record of the bitmap currently handed out, together with the parameters that
        /// produced it. It owns the proxy and any disposable brush, and it is always replaced as a
        /// whole under the lock.
        /// </summary>
        private readonly struct Snapshot : IDisposable, IEquatable<Snapshot>
        {
            private readonly RefCountedImageProxy _bitmap;
            private readonly int _imgIdx;
            private readonly int _subIdx;
            private readonly int _width;
            private readonly int _height;
            private readonly ImgSizeFlags _flags;
            private readonly object _bkgBrush;

            public RefCountedImageProxy Bitmap
            {
                get => _bitmap;
                init => _bitmap = value;
            }

            public int ImgIdx
            {
                get => _imgIdx;
                init => _imgIdx = value;
            }

            public int SubIdx
            {
                get => _subIdx;
                init => _subIdx = value;
            }

            public int Width
            {
                get => _width;
                init => _width = value;
            }

            public int Height
            {
                get => _height;
                init => _height = value;
            }

            public ImgSizeFlags Flags
            {
                get => _flags;
                init => _flags = value;
            }

            public object BkgBrush
            {
                get => _bkgBrush;
                init => _bkgBrush = value;
            }

            public Snapshot(RefCountedImageProxy Bitmap, int ImgIdx, int SubIdx, int Width, int Height, ImgSizeFlags Flags, object BkgBrush)
            {
                _bitmap = Bitmap;
                _imgIdx = ImgIdx;
                _subIdx = SubIdx;
                _width = Width;
                _height = Height;
                _flags = Flags;
                _bkgBrush = BkgBrush;
            }

            /// <summary>
            /// No bitmap, image 0 and frame 0, which is the same state Init gives every instance.
            /// </summary>
            internal static Snapshot Empty()
            {
                return new Snapshot(null, 0, 0, 0, 0, ImgSizeFlags.Default, null);
            }

            /// <summary>
            /// Copies of this struct share the same proxy and brush references, so callers take the
            /// copy out under the lock and call this once, outside it.
            /// </summary>
            public void Dispose()
            {
                Bitmap?.Dispose();
                if (BkgBrush is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            /// <summary>
            /// Compares the live bitmap's dimensions rather than the stored Width and Height, and
            /// compares the brush by reference. With no bitmap it returns false, so a new one gets
            /// built.
            /// </summary>
            internal bool IsSame(int imgIdx, int imgSubIdx, int width, int height, ImgSizeFlags flags, object bkgBrush)
            {
                if (Bitmap != null && imgIdx == ImgIdx && imgSubIdx == SubIdx && width == Bitmap.Width && height == Bitmap.Height && flags == Flags)
                {
                    return BkgBrush == bkgBrush;
                }

                return false;
            }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("Snapshot");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }

                builder.Append('}');
                return builder.ToString();
            }

            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append("Bitmap = ");
                builder.Append(Bitmap);
                builder.Append(", ImgIdx = ");
                builder.Append(ImgIdx.ToString());
                builder.Append(", SubIdx = ");
                builder.Append(SubIdx.ToString());
                builder.Append(", Width = ");
                builder.Append(Width.ToString());
                builder.Append(", Height = ");
                builder.Append(Height.ToString());
                builder.Append(", Flags = ");
                builder.Append(Flags.ToString());
                builder.Append(", BkgBrush = ");
                builder.Append(BkgBrush);
                return true;
            }

            public static bool operator !=(Snapshot left, Snapshot right)
            {
                return !(left == right);
            }

            public static bool operator ==(Snapshot left, Snapshot right)
            {
                return left.Equals(right);
            }

            public override int GetHashCode()
            {
                // Each field is folded in with the same multiplier, and unchecked lets the
                // arithmetic wrap on overflow instead of throwing.
                unchecked
                {
                    int hash = EqualityComparer<RefCountedImageProxy>.Default.GetHashCode(_bitmap);
                    hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_imgIdx);
                    hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_subIdx);
                    hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_width);
                    hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_height);
                    hash = hash * -1521134295 + EqualityComparer<ImgSizeFlags>.Default.GetHashCode(_flags);
                    hash = hash * -1521134295 + EqualityComparer<object>.Default.GetHashCode(_bkgBrush);
                    return hash;
                }
            }

            public override bool Equals(object obj)
            {
                return obj is Snapshot other && Equals(other);
            }

            /// <summary>
            /// Compares all seven fields. The proxy and the brush use their default comparers,
            /// which means reference equality unless those types override Equals.
            /// </summary>
            public bool Equals(Snapshot other)
            {
                return EqualityComparer<RefCountedImageProxy>.Default.Equals(_bitmap, other._bitmap)
                    && EqualityComparer<int>.Default.Equals(_imgIdx, other._imgIdx)
                    && EqualityComparer<int>.Default.Equals(_subIdx, other._subIdx)
                    && EqualityComparer<int>.Default.Equals(_width, other._width)
                    && EqualityComparer<int>.Default.Equals(_height, other._height)
                    && EqualityComparer<ImgSizeFlags>.Default.Equals(_flags, other._flags)
                    && EqualityComparer<object>.Default.Equals(_bkgBrush, other._bkgBrush);
            }

            public void Deconstruct(out RefCountedImageProxy Bitmap, out int ImgIdx, out int SubIdx, out int Width, out int Height, out ImgSizeFlags Flags, out object BkgBrush)
            {
                Bitmap = this.Bitmap;
                ImgIdx = this.ImgIdx;
                SubIdx = this.SubIdx;
                Width = this.Width;
                Height = this.Height;
                Flags = this.Flags;
                BkgBrush = this.BkgBrush;
            }
        }

        /// <summary>
        /// Element and attribute names of the XML form that Save writes and Load reads.
        /// </summary>
        public const string XmlNode_Root = "symRef";

        public const string XmlNode_ImageInfo = "imgInfo";

        public const string XmlAttr_Id = "id";

        public const string XmlAttr_SenseId = "senseId";

        public const string XmlAttr_NumImages = "numImages";

        public const string XmlAttr_Width = "w";

        public const string XmlAttr_Height = "h";

        public const string XmlAttr_NumFrames = "frames";

        private string _imageId;

        /// <summary>
        /// Native images, either supplied at construction or filled by LoadNativeImages; null until
        /// one of those happens.
        /// </summary>
        private IImage[] _nativeImages;

        /// <summary>
        /// Metadata indexed like _nativeImages when built from them, but it may also come from XML
        /// or a Clone while _nativeImages is still null.
        /// </summary>
        private ImageInfo[] _nativeInfo;

        private int _numImages;

        /// <summary>
        /// Sum of the frame counts over all images. For example, images with 3 and 1 frames give 4.
        /// </summary>
        private int _numFrames;

        /// <summary>
        /// 0 when no sense is given; GetSense treats zero and negative values as no sense.
        /// </summary>
        private int _senseId;

        private Snapshot _current;

        /// <summary>
        /// Guards _nativeImages, _nativeInfo, both counts and _current.
        /// </summary>
        private readonly object _nativeImagesSync = new object();

        /// <summary>
        /// May be null. Availability checks and image loading then use only the language manager.
        /// </summary>
        private MpsMediaCacheManager _cacheMngr;

        public int NumImages => _numImages;

        public int NumFrames => _numFrames;

        /// <summary>
        /// Uses the current image index, which stays 0 until SetBitmap or NextBitmap changes it.
        /// </summary>
        public IImage NativeImage => GetNativeImage(_current.ImgIdx);

        public Size NativeSize => GetNativeSize(_current.ImgIdx);

        public int NativeWidth => NativeSize.Width;

        public int NativeHeight => NativeSize.Height;

        /// <summary>
        /// The proxy last built by SetBitmap. It is disposed when the snapshot is replaced or the
        /// instance is disposed.
        /// </summary>
        public RefCountedImageProxy CurBitmap => _current.Bitmap;

        public string Identifier => _imageId;

        public int SenseId => _senseId;

        public string MarkupIdentifier => Identifier;

        public bool HasValidId => !string.IsNullOrEmpty(_imageId);

        /// <summary>
        /// True for a blank id as well as for an id whose images can be found.
        /// </summary>
        public bool HasValidOrBlankSymbol => string.IsNullOrEmpty(_imageId) || HasImageAvailable();

        public bool HasValidSymbol => HasImageAvailable();

        public bool HasBlankSymbol => string.IsNullOrEmpty(_imageId);

        public SymbolReference()
        {
        }

        public SymbolReference(string imageId, int senseId)
            : this(imageId, senseId, (MpsMediaCacheManager)null)
        {
        }

        public SymbolReference(string imageId, int senseId, MpsMediaCacheManager mngr)
        {
            Init(imageId, senseId, null, mngr);
        }

        /// <summary>
        /// Copies only the id and sense id; a null source gives a blank reference with sense 0. No
        /// images or metadata are shared.
        /// </summary>
        public SymbolReference(SymbolReference symbolRef, MpsMediaCacheManager mngr)
            : this(symbolRef?._imageId, symbolRef?._senseId ?? 0, mngr)
        {
        }

        public SymbolReference(IImage image)
            : this(null, 0, image)
        {
        }

        /// <summary>
        /// A null image still makes a one-slot array, so the metadata records one image of 0x0 with
        /// no frames.
        /// </summary>
        public SymbolReference(string imageId, int senseId, IImage image)
        {
            Init(imageId, senseId, new IImage[1] { image }, null);
        }

        public SymbolReference(Symbol symbol)
            : this(symbol, null)
        {
        }

        /// <summary>
        /// The id is "SYM:" followed by the symbol's identifier. A null symbol gives a blank
        /// reference, and a null sense gives sense 0.
        /// </summary>
        public SymbolReference(Symbol symbol, Sense sense)
            : this(symbol == null ? null : $"SYM:{symbol.Identifier}", sense?.ID ?? 0)
        {
        }

        /// <summary>
        /// Same as above, except the identifier can be the language manager's adjusted one.
        /// </summary>
        public SymbolReference(Symbol symbol, Sense sense, bool adjustIdentifier)
            : this(symbol == null ? null : $"SYM:{(adjustIdentifier ? LWDataManager.LanguageManager.GetAdjustedIdentifier(symbol) : symbol.Identifier)}", sense?.ID ?? 0)
        {
        }

        public SymbolReference(string imageId)
            : this(imageId, 0)
        {
        }

        /// <summary>
        /// Init resets all state first. Load then overwrites the id, sense id, counts and metadata
        /// from the element, and no images are loaded.
        /// </summary>
        public SymbolReference(XPathNavigator node, MpsMediaCacheManager mngr)
        {
            Init(null, 0, null, mngr);
            Load(node);
        }

        /// <summary>
        /// Dispose(bool) does not consult its flag, so this path also disposes the snapshot and the
        /// native images.
        /// </summary>
        ~SymbolReference()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The snapshot is swapped for Empty under the lock and disposed outside it. The image
        /// array itself is kept, but each slot is disposed and set to null, so later lookups find
        /// null entries instead of disposed images.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            Snapshot previous;
            IImage[] nativeImagesToDispose;
            lock (_nativeImagesSync)
            {
                previous = _current;
                nativeImagesToDispose = _nativeImages;
                _current = Snapshot.Empty();
            }

            previous.Dispose();
            if (nativeImagesToDispose == null)
            {
                return;
            }

            for (int i = 0; i < nativeImagesToDispose.Length; i++)
            {
                nativeImagesToDispose[i]?.Dispose();
                nativeImagesToDispose[i] = null;
            }
        }

        /// <summary>
        /// Copies the id, sense id, manager, counts and a deep copy of the metadata, taken under
        /// the lock. Images and the current bitmap are not copied, so the clone loads images again
        /// when it needs them. Counts are set after Init because Init zeroes them.
        /// </summary>
        public SymbolReference Clone()
        {
            SymbolReference symbolReference = new SymbolReference();
            symbolReference.Init(_imageId, _senseId, null, _cacheMngr);
            ImageInfo[] nativeInfoCopy = null;
            int numImages;
            int numFrames;
            lock (_nativeImagesSync)
            {
                numImages = _numImages;
                numFrames = _numFrames;
                if (_nativeInfo != null)
                {
                    nativeInfoCopy = new ImageInfo[_nativeInfo.Length];
                    for (int i = 0; i < _nativeInfo.Length; i++)
                    {
                        nativeInfoCopy[i] = _nativeInfo[i]?.Clone();
                    }
                }
            }

            symbolReference._numImages = numImages;
            symbolReference._numFrames = numFrames;
            if (nativeInfoCopy != null)
            {
                symbolReference._nativeInfo = nativeInfoCopy;
            }

            return symbolReference;
        }

        /// <summary>
        /// Registers this symbol's identifier with the project's media manager for refPath. This
        /// happens when the manager does not report the identifier as a symbol reference, or when
        /// embedding is enabled.
        /// </summary>
        public void AddReference(MpsContext context, string refPath)
        {
            if (context == null || string.IsNullOrEmpty(refPath))
            {
                return;
            }

            bool value = true;
            string text = context.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols];
            if (!string.IsNullOrEmpty(text))
            {
                // TryParse sets the value to false on failure. An unparsable property therefore
                // turns embedding off, while a missing or empty one leaves it on.
                bool.TryParse(text, out value);
            }

            MpsMediaCacheManager mediaManager = context.MediaManager;
            if (mediaManager != null && (!mediaManager.IsSymbolReference(Identifier) || value))
            {
                mediaManager.AddReference(Identifier, refPath);
            }
        }

        /// <summary>
        /// A string or another SymbolReference matches by id, ignoring case. Anything else falls
        /// back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string id)
            {
                return string.Equals(_imageId, id, StringComparison.OrdinalIgnoreCase);
            }

            if (obj is SymbolReference other)
            {
                return string.Equals(_imageId, other._imageId, StringComparison.OrdinalIgnoreCase);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Loads images first. It returns the stored image itself, and returns null instead of
        /// throwing when nothing is loaded or the index is out of range.
        /// </summary>
        public IImage GetNativeImage(int imageIdx)
        {
            if (!LoadNativeImages())
            {
                return null;
            }

            lock (_nativeImagesSync)
            {
                if (_nativeImages == null)
                {
                    return null;
                }

                if (imageIdx < 0 || imageIdx >= _nativeImages.Length)
                {
                    return null;
                }

                return _nativeImages[imageIdx];
            }
        }

        public Size GetNativeSize() => NativeSize;

        /// <summary>
        /// Goes through EnsureNativeImagesLoaded, so metadata read from XML is enough and no image
        /// has to be loaded. A negative index, an index past the metadata, or no metadata gives
        /// Size.Empty.
        /// </summary>
        public Size GetNativeSize(int imageIdx)
        {
            if (imageIdx < 0 || !EnsureNativeImagesLoaded())
            {
                return Size.Empty;
            }

            lock (_nativeImagesSync)
            {
                if (imageIdx >= _nativeInfo.Length)
                {
                    return Size.Empty;
                }

                ImageInfo imageInfo = _nativeInfo[imageIdx];
                return new Size(imageInfo.Width, imageInfo.Height);
            }
        }

        /// <summary>
        /// Moves to the next frame of the current image, then to frame 0 of the next image,
        /// wrapping from the last image back to the first. For example, with images of 3 and 1
        /// frames: (0,0), (0,1), (0,2), (1,0), then (0,0). It needs a bitmap already built by
        /// SetBitmap, and it reuses that bitmap's actual size, flags and brush.
        /// </summary>
        public IImage NextBitmap()
        {
            Snapshot previous;
            int imageArrayLength;
            int frameCount;
            lock (_nativeImagesSync)
            {
                if (_nativeImages == null || _nativeInfo == null || _current.Bitmap == null)
                {
                    return null;
                }

                previous = _current;
                imageArrayLength = _nativeImages.Length;
                if (imageArrayLength == 0 || _current.ImgIdx < 0 || _current.ImgIdx >= imageArrayLength)
                {
                    return null;
                }

                frameCount = _nativeInfo[_current.ImgIdx].NumFrames;
            }

            int imgIdx = previous.ImgIdx;
            int subIdx = previous.SubIdx;
            // A frame count of 1 or 0 skips straight to the next image.
            if (subIdx < frameCount - 1)
            {
                subIdx++;
            }
            else
            {
                imgIdx++;
                if (imgIdx >= imageArrayLength)
                {
                    imgIdx = 0;
                }

                subIdx = 0;
            }

            return SetBitmap(imgIdx, subIdx, previous.Bitmap.Width, previous.Bitmap.Height, previous.Flags, previous.BkgBrush);
        }

        /// <summary>
        /// Builds the bitmap for the current image and frame, which are 0 and 0 on first use. A
        /// null result leaves the current snapshot unchanged.
        /// </summary>
        public IImage InitBitmap(int width, int height, ImgSizeFlags flags, object bkgBrush)
        {
            return SetBitmap(_current.ImgIdx, _current.SubIdx, width, height, flags, bkgBrush);
        }

        /// <summary>
        /// Resets all state. With images, SetNativeInfoLocked rebuilds metadata and counts from
        /// them; with null images, metadata stays null and the counts stay zero.
        /// </summary>
        private void Init(string imageId, int senseId, IImage[] images, MpsMediaCacheManager mngr)
        {
            _cacheMngr = mngr;
            _imageId = imageId;
            _senseId = senseId;
            _current = new Snapshot(null, 0, 0, 0, 0, ImgSizeFlags.Default, null);
            lock (_nativeImagesSync)
            {
                _nativeImages = images;
                _nativeInfo = null;
                _numImages = 0;
                _numFrames = 0;
                SetNativeInfoLocked(alwaysSet: true);
            }
        }

        public void Save(XmlWriter writer)
        {
            Save(writer, "symRef");
        }

        /// <summary>
        /// Metadata is copied under the lock and written outside it, one imgInfo child per non-null
        /// entry. The frame total is not written because Load recomputes it from the children.
        /// </summary>
        public void Save(XmlWriter writer, string rootNodeName)
        {
            writer.WriteStartElement(rootNodeName);
            writer.WriteAttributeString("id", _imageId);
            writer.WriteAttributeString("senseId", _senseId.ToString());
            writer.WriteAttributeString("numImages", _numImages.ToString());
            ImageInfo[] nativeInfoCopy = null;
            lock (_nativeImagesSync)
            {
                if (_nativeInfo != null)
                {
                    nativeInfoCopy = new ImageInfo[_nativeInfo.Length];
                    for (int i = 0; i < _nativeInfo.Length; i++)
                    {
                        nativeInfoCopy[i] = _nativeInfo[i]?.Clone();
                    }
                }
            }

            if (nativeInfoCopy != null)
            {
                ImageInfo[] array = nativeInfoCopy;
                foreach (ImageInfo imageInfo in array)
                {
                    if (imageInfo != null)
                    {
                        writer.WriteStartElement("imgInfo");
                        writer.WriteAttributeString("w", imageInfo.Width.ToString());
                        writer.WriteAttributeString("h", imageInfo.Height.ToString());
                        writer.WriteAttributeString("frames", imageInfo.NumFrames.ToString());
                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the id, sense id and image count from attributes, passing -1 as the second
        /// argument for the last two. Child elements named imgInfo, in any case, each add one
        /// metadata entry, and other children are ignored. _numFrames is the sum of their frame
        /// counts. numImages is not checked against the number of children, and _nativeImages is
        /// left untouched.
        /// </summary>
        private bool Load(XPathNavigator node)
        {
            _imageId = node.GetAttribute("id", string.Empty);
            _senseId = TextConverter.Int(node.GetAttribute("senseId", string.Empty), -1);
            _numImages = TextConverter.Int(node.GetAttribute("numImages", string.Empty), -1);
            List<ImageInfo> list = new List<ImageInfo>(10);
            XPathNodeIterator xPathNodeIterator = node.SelectChildren(XPathNodeType.Element);
            _numFrames = 0;
            while (xPathNodeIterator.MoveNext())
            {
                XPathNavigator current = xPathNodeIterator.Current;
                if (string.Equals(current.Name, "imgInfo", StringComparison.OrdinalIgnoreCase))
                {
                    int frames = TextConverter.Int(current.GetAttribute("frames", string.Empty), 0);
                    _numFrames += frames;
                    list.Add(new ImageInfo(TextConverter.Int(current.GetAttribute("w", string.Empty), 0), TextConverter.Int(current.GetAttribute("h", string.Empty), 0), frames));
                }
            }

            ImageInfo[] nativeInfo = list.ToArray();
            lock (_nativeImagesSync)
            {
                _nativeInfo = nativeInfo;
            }

            return true;
        }

        /// <summary>
        /// A null result from GetBitmap returns null and keeps the old snapshot. Otherwise the
        /// result is wrapped in a new proxy and swapped in under the lock, and the previous proxy
        /// and brush are disposed outside it.
        /// </summary>
        private RefCountedImageProxy SetBitmap(int imgIdx, int imgSubIdx, int width, int height, ImgSizeFlags flags, object bkgBrush)
        {
            IImage bitmap = GetBitmap(imgIdx, imgSubIdx, width, height, flags, bkgBrush);
            if (bitmap == null)
            {
                return null;
            }

            RefCountedImageProxy refCountedImageProxy = new RefCountedImageProxy(bitmap);
            Snapshot previous;
            lock (_nativeImagesSync)
            {
                previous = _current;
                _current = new Snapshot(refCountedImageProxy, imgIdx, imgSubIdx, width, height, flags, bkgBrush);
            }
            // When GetBitmap reused the current bitmap, it returned the previous proxy itself, and
            // that proxy is left undisposed.
            if (previous.Bitmap != null && previous.Bitmap != bitmap)
            {
                previous.Bitmap.Dispose();
            }

            // The brush is disposed only when a different one replaces it, so passing the same
            // brush again keeps it alive.
            if (previous.BkgBrush is IDisposable disposable && previous.BkgBrush != bkgBrush)
            {
                disposable.Dispose();
            }

            return refCountedImageProxy;
        }

        /// <summary>
        /// Steps run in order: ensure images are loaded, raise tiny sizes, reuse the current bitmap
        /// if it matches, try the shared cache, clamp the indices, select the frame, reuse or
        /// resize the native image, then store plain results in the cache.
        /// </summary>
        private IImage GetBitmap(int imgIdx, int imgSubIdx, int width, int height, ImgSizeFlags flags, object bkgBrush)
        {
            IImage image;
            int numFrames;
            if (!LoadNativeImages())
            {
                return null;
            }

            // Sizes from 1 to 9 become 10; zero and negative sizes pass through unchanged.
            ValidateWidthHeight(ref width, ref height);
            lock (_nativeImagesSync)
            {
                if (_current.IsSame(imgIdx, imgSubIdx, width, height, flags, bkgBrush))
                {
                    return _current.Bitmap;
                }

                // The cache is only consulted for requests with default flags and no brush, the
                // same condition under which results are stored further down.
                if (LWDataManager.ImageCache != null && flags == ImgSizeFlags.Default && bkgBrush == null)
                {
                    IImage image3 = LWDataManager.ImageCache.GetImage(_imageId, imgIdx, imgSubIdx, width, height);
                    if (image3 != null)
                    {
                        return image3;
                    }
                }

                if (_nativeImages == null || _nativeImages.Length == 0)
                {
                    return null;
                }

                // Out-of-range indices are clamped rather than rejected. With 3 images, -2 becomes
                // 0 and 7 becomes 2.
                if (imgIdx < 0)
                {
                    imgIdx = 0;
                }
                if (imgIdx >= _nativeImages.Length)
                {
                    imgIdx = _nativeImages.Length - 1;
                }

                image = _nativeImages[imgIdx];
                if (image == null)
                {
                    return null;
                }

                if (_nativeInfo == null || imgIdx >= _nativeInfo.Length)
                {
                    return null;
                }

                numFrames = _nativeInfo[imgIdx].NumFrames;
                // The frame index is clamped in the same way. With 0 frames it ends at -1, but
                // SetImageFrame is only called when there is more than one frame.
                if (imgSubIdx < 0)
                {
                    imgSubIdx = 0;
                }
                if (imgSubIdx >= numFrames)
                {
                    imgSubIdx = numFrames - 1;
                }

                if (numFrames > 1)
                {
                    // Selects the frame on the shared native image itself, changing that stored
                    // object's state.
                    image.SetImageFrame(imgSubIdx);
                }

                IImage image4 = null;
                // A plain request reuses the native image only if it belongs to the current image
                // index and already has exactly the requested size. It is then wrapped in a
                // ManualDisposeImageProxy instead of being returned as is.
                if (flags == ImgSizeFlags.Default && bkgBrush == null)
                {
                    image4 = _nativeImages[imgIdx];
                    if (image4 == null || imgIdx != _current.ImgIdx || width != image4.Width || height != image4.Height)
                    {
                        image4 = null;
                    }
                    else
                    {
                        image4 = new ManualDisposeImageProxy(image4);
                    }
                }

                if (image4 == null)
                {
                    image4 = image.ResizeImage(width, height, flags, bkgBrush);
                }

                // Images produced with no flags or brush are stored in the shared cache under
                // id, image and frame.
                if (flags == ImgSizeFlags.Default && bkgBrush == null)
                {
                    LWDataManager.ImageCache?.SetImage(_imageId, imgIdx, imgSubIdx, image4);
                }
                return image4;
            }
        }

        /// <summary>
        /// A blank id is never available, and already-loaded images always are. Otherwise the cache
        /// manager is asked, or the language manager's symbol records when there is no manager;
        /// nothing is loaded here.
        /// </summary>
        private bool HasImageAvailable()
        {
            if (string.IsNullOrEmpty(_imageId))
            {
                return false;
            }

            lock (_nativeImagesSync)
            {
                if (_nativeImages != null)
                {
                    return true;
                }
            }

            if (_cacheMngr == null)
            {
                return LWDataManager.LanguageManager.HasSymbolRecord(_imageId);
            }

            return _cacheMngr.HasImageAvailable(_imageId);
        }

        /// <summary>
        /// Metadata whose first entry has a valid size is enough, so metadata read from XML avoids
        /// loading images. The field is read once into a local so all three checks see the same
        /// array.
        /// </summary>
        private bool EnsureNativeImagesLoaded()
        {
            ImageInfo[] nativeInfo = _nativeInfo;
            if (nativeInfo != null && nativeInfo.Length >= 1 && nativeInfo[0].IsNativeSizeValid())
            {
                return true;
            }

            return LoadNativeImages();
        }

        /// <summary>
        /// Checks under the lock, loads from the fallbacks outside it, then checks again, because
        /// another thread may have installed images in between. Unless alwaysLoad is set, those
        /// images win and the fresh array is discarded.
        /// </summary>
        private bool LoadNativeImages(bool alwaysLoad = false)
        {
            lock (_nativeImagesSync)
            {
                if (!alwaysLoad && _nativeImages != null)
                {
                    return SetNativeInfoLocked(alwaysSet: false);
                }
            }

            // Native images can fall back to:
            // - Project/MPS media cache images via LoadImages(imageId)
            // - Language symbol repository images via GetImages(imageId)
            IImage[] array = NativeImageFallback.Load(
                _imageId,
                _cacheMngr == null ? null : _cacheMngr.LoadImages,
                imageId => LWDataManager.LanguageManager.GetImages(imageId));

            lock (_nativeImagesSync)
            {
                if (!alwaysLoad && _nativeImages != null)
                {
                    return SetNativeInfoLocked(alwaysSet: false);
                }

                // A null load result keeps any images already present and fails only when there
                // are none.
                if (array != null)
                {
                    _nativeImages = array;
                }
                else if (_nativeImages == null)
                {
                    return false;
                }

                return SetNativeInfoLocked(alwaysSet: true);
            }
        }

        /// <summary>
        /// The caller must hold _nativeImagesSync. With alwaysSet false, existing metadata is kept
        /// even if it came from XML. Otherwise the counts are rebuilt from the images: images with
        /// 3 and 1 frames give _numImages 2 and _numFrames 4, and null slots add 0.
        /// </summary>
        private bool SetNativeInfoLocked(bool alwaysSet)
        {
            if (!alwaysSet && _nativeInfo != null)
            {
                return true;
            }

            if (_nativeImages == null)
            {
                return false;
            }

            _numImages = _nativeImages.Length;
            _numFrames = 0;
            _nativeInfo = new ImageInfo[_numImages];
            for (int i = 0; i < _numImages; i++)
            {
                _nativeInfo[i] = new ImageInfo(_nativeImages[i]);
                _numFrames += _nativeInfo[i].NumFrames;
            }

            return true;
        }

        public static bool IsValid(SymbolReference symbolRef)
        {
            if (symbolRef != null)
            {
                return symbolRef.HasValidSymbol;
            }

            return false;
        }

        public IImage GetLibraryBitmap(Size size)
        {
            // Fits image 0 into the given size using the Scaled, Crop and BestFit flags.
            return GetLibraryBitmap(0, size.Width, size.Height, ImgSizeFlags.Scaled | ImgSizeFlags.Crop | ImgSizeFlags.BestFit, null);
        }

        /// <summary>
        /// Bypasses the native images, the snapshot and the shared cache. It fetches from the
        /// language manager on each call and resizes the result.
        /// </summary>
        public IImage GetLibraryBitmap(int imgIdx, int width, int height, ImgSizeFlags flags, object bkgBrush)
        {
            ValidateWidthHeight(ref width, ref height);
            IImage image = LWDataManager.LanguageManager.GetImage(Identifier, imgIdx);
            return image.ResizeImage(width, height, flags, bkgBrush);
        }

        /// <summary>
        /// For example, 5 by 0 becomes 10 by 0, while 12 by -1 is left unchanged.
        /// </summary>
        private static void ValidateWidthHeight(ref int width, ref int height)
        {
            if (width > 0 && width < 10)
            {
                width = 10;
            }

            if (height > 0 && height < 10)
            {
                height = 10;
            }
        }

        public Symbol GetSymbol()
        {
            return LWDataManager.LanguageManager.GetSymbol(Identifier);
        }

        public Sense GetSense()
        {
            if (_senseId <= 0)
            {
                return null;
            }

            // The lookup key is the decimal text of the sense id.
            return LWDataManager.LanguageManager.GetSense(_senseId.ToString());
        }

        /// <summary>
        /// Two nulls are equivalent and one null is not. Otherwise ids are compared ordinally and
        /// case-sensitively, unlike Equals, which ignores case.
        /// </summary>
        public static bool AreEquivalent(SymbolReference symbolRef1, SymbolReference symbolRef2)
        {
            if (symbolRef1 == null || symbolRef2 == null)
            {
                return object.Equals(symbolRef1, symbolRef2);
            }

            return string.CompareOrdinal(symbolRef1.Identifier, symbolRef2.Identifier) == 0;
        }
    }
}
