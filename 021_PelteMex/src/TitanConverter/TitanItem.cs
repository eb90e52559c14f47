/*
 * Base class for the items a button carries, together with the logic that reads each item from a
 * board stream and writes it back. CreateAndRead reads a 32-bit type tag, builds the matching
 * subclass and hands the reader to that subclass's abstract Read. The subclasses shown pass
 * through the shared three-argument Read and Write. Those handle the common header: a bounding box
 * stored as left, top, right and bottom, an optional color, and, from version 118 on, 16-bit
 * flags. Subclasses write their own type tag before calling the shared Write, so a stream written
 * here can be read back through CreateAndRead.
 */
using PelteMex.Rubicon.Rubicon;
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PelteMex.TitanConverter
{
    public abstract class TitanItem
    {
        #region public properties

        /// <summary>
        /// the bounding box for this TitanItem
        /// </summary>
        public Rectangle BoundingBox { get; set; }

        /// <summary>
        /// the view bounding box not stored in file
        /// </summary>
        public Rectangle ViewBoundingBox { get; set; }

        /// <summary>
        /// item control flags
        /// </summary>
        public Int16 Flags { get; set; }

        /// <summary>
        /// color of item
        /// </summary>
        public uint ItemColor { get; set; }

        /// <summary>
        /// see if item is anchored
        /// </summary>
        public bool IsAnchored
        {
            get
            {
                // The item is anchored when the Anchored bit is set in Flags, whatever the other
                // bits hold.
                return (Flags & (int)TitanItemFlag.Anchored) != 0;
            }
            set
            {
                if (value)
                {
                    // The compound assignment narrows the int result back to Int16, so only the
                    // low 16 bits of the flag value are kept.
                    Flags |= (int)TitanItemFlag.Anchored;
                }
                else
                {
                    // Clears just the Anchored bit and leaves every other flag as it was.
                    Flags &= (~(int)TitanItemFlag.Anchored);
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Create and read an item
        /// </summary>
        public static TitanItem CreateAndRead(BinaryReader br, Int16 version)
        {
            TitanItem titanItem = null;

            // The tag comes before the item body; TitanTextItem and TitanMetafileItem write it
            // first in their own Write.
            Int32 itemTypeInt = br.ReadInt32();

            switch (itemTypeInt)
            {
                case (int)TitanItemEnum.Bitmap:
                    titanItem = new TitanBitmapItem();
                    break;

                case (int)TitanItemEnum.Text:
                    titanItem = new TitanTextItem();
                    break;

                case (int)TitanItemEnum.Line:
                    titanItem = new TitanLineItem();
                    break;

                case (int)TitanItemEnum.Metafile:
                    titanItem = new TitanMetafileItem();
                    break;

                default:
                    // An unknown tag throws, and the reader is left just past the four tag bytes.
                    throw new InvalidDataException($"Unknown item type: {itemTypeInt}");
            }

            // The subclass Read reads the rest of the item, starting with the shared header.
            titanItem.Read(br, version);

            return (titanItem);
        }

        /// <summary>
        /// recalculate the revised coordinates for view
        /// </summary>
        public void RecalculateViewCoordinates(TitanButton parentButton, ITextMeasurementService textMeasurementService)
        {
            TitanTextItem textItem = this as TitanTextItem;
            if (textItem != null)
            {
                // Text items are measured through the text service, then the stored width and
                // height are rebuilt from the view size. The view size is divided by
                // TitanBoard.Scale and rounded by adding 0.5 before truncating to int.
                ViewBoundingBox = TitanBoard.RecalculateTextCoordinates(textItem, parentButton, textMeasurementService);
                BoundingBox = new Rectangle(BoundingBox.Left, BoundingBox.Top, (int)(ViewBoundingBox.Width / TitanBoard.Scale + 0.5), (int)(ViewBoundingBox.Height / TitanBoard.Scale + 0.5));
            }
            else
            {
                // Other items map their stored box straight to view coordinates.
                ViewBoundingBox = TitanBoard.RecalculateCoordinates(BoundingBox);
            }
        }

        /// <summary>
        /// read from file
        /// </summary>
        public abstract void Read(BinaryReader br, Int16 version);

        /// <summary>
        /// read from file
        /// </summary>
        public virtual void Read(BinaryReader br, Int16 version, bool bReadColor)
        {
            //get bounding box
            Rectangle boundingBox = new Rectangle();
            boundingBox.X = br.ReadInt32();
            boundingBox.Y = br.ReadInt32();
            // The file holds right and bottom edges, so width and height are derived from them;
            // for example, left 10 and right 40 give a width of 30.
            boundingBox.Width = br.ReadInt32() - boundingBox.X;
            boundingBox.Height = br.ReadInt32() - boundingBox.Y;
            BoundingBox = boundingBox;

            // TitanTextItem passes true and TitanMetafileItem passes false, so only text items
            // carry a color here.
            if (bReadColor)
            {
                ItemColor = TitanHelper.ReadColor(br);
            }

            // Files before version 118 hold no flags, so Flags keeps whatever value it already
            // had.
            if (version >= 118)
            {
                Flags = br.ReadInt16();
            }
        }

        /// <summary>
        /// write to file
        /// </summary>
        public abstract void Write(BinaryWriter bw, Int16 version);

        /// <summary>
        /// write to file
        /// </summary>
        public virtual void Write(BinaryWriter bw, Int16 version, bool bWriteColor)
        {
            //write bounding box
            bw.Write(BoundingBox.X);
            bw.Write(BoundingBox.Y);
            // Converts width and height back to right and bottom edges, the reverse of Read.
            bw.Write(BoundingBox.X + BoundingBox.Width);
            bw.Write(BoundingBox.Y + BoundingBox.Height);

            if (bWriteColor)
            {
                //write item color
                TitanHelper.WriteColor(bw, ItemColor);
            }

            // This gate must match the one in Read, or every later field in the stream is
            // misaligned.
            if (version >= 118)
            {
                bw.Write(Flags);
            }
        }

        /// <summary>
        /// validate this item
        /// </summary>
        public virtual bool Validate(Int16 version, bool skipWarnings)
        {
            bool result = true;

            // Flags cannot be stored below version 118, so any nonzero value adds a warning and
            // fails validation.
            if (version < 118)
            {
                if (Flags != 0)
                {
                    //no support
                    result = false;
                    TitanBoard.AddWarning("Item flags are not supported");
                }
            }

            return result;
        }

        #endregion
    }
}
