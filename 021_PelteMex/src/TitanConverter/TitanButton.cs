using PelteMex.Rubicon.Rubicon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// A Titan board button
    /// An enclosed button contains an Enclosee
    /// An enclosed button is contained in an Enclosed relationship
    /// Each Titan board is comprised of Titan buttons which are then linked to the next board via button actions
    /// </summary>
    public class TitanButton
    {
        /// <summary>
        /// The associated Atlas button
        /// </summary>
        public TitanButton AtlasButton { get; set; }

        /// <summary>
        /// The array of vertices that define this button if freehand
        /// </summary>
        public Point[] Vertices { get; set; }

        /// <summary>
        /// The list of actions possible for this button
        /// </summary>
        public List<TitanAction> ActionList { get; set; }

        /// <summary>
        /// The list of items for this button
        /// </summary>
        public List<TitanItem> ItemList { get; set; }

        /// <summary>
        /// The type of button this is (see possible values in the TitanButtonType enumeration)
        /// </summary>
        public TitanButtonType ButtonType { get; set; }

        /// <summary>
        /// The bounding box for this button
        /// </summary>
        public Rectangle BoundingBox { get; set; }

        /// <summary>
        /// The bounding box for the converted Titan View board ... not saved in file
        /// </summary>
        public Rectangle ViewBoundingBox { get; set; }

        /// <summary>
        /// The button that encloses this button (or NULL if this button is not enclosed)
        /// </summary>
        public TitanButton EncloserButton { get; set; }

        /// <summary>
        /// The button that this button encloses (or NULL if this button is not an encloser)
        /// </summary>
        public TitanButton EncloseeButton { get; set; }

        /// <summary>
        /// The specified WhereNext button (or NULL if not specified)
        /// </summary>
        public TitanButton WhereNextButton { get; set; }

        /// <summary>
        /// The sequence order
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        /// The corner setting of this button
        /// </summary>
        public int Corner { get; set; }

        /// <summary>
        /// The body color of this button
        /// </summary>
        public uint BodyColor { get; set; }

        /// <summary>
        /// the thickness of this button
        /// </summary>
        public int Thickness { get; set; }

        /// <summary>
        /// The border color of this button
        /// </summary>
        public uint BorderColor { get; set; }

        /// <summary>
        /// The number of times this button has been pressed
        /// </summary>
        public int UsageCount { get; set; }

        /// <summary>
        /// The key code associated with this button
        /// </summary>
        public int KeyCode { get; set; }

        /// <summary>
        /// The status of this button
        /// </summary>
        public TitanStatus Status { get; set; }

        /// <summary>
        /// Is this button shadowed
        /// </summary>
        public bool IsShadowed { get; set; }

        /// <summary>
        /// Is this button in a custom sequence
        /// </summary>
        public bool InCustomSequence { get; set; }

        /// <summary>
        /// The scan HS type for this button
        /// </summary>
        public TitanStopScanType StopScanType { get; set; }

        /// <summary>
        /// The number of vertices for this button (0 if not freeform)
        /// </summary>
        public int VertexCount { get; set; }

        /// <summary>
        /// Button control flags
        /// </summary>
        public int Flags { get; set; }

        /// <summary>
        /// Button name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// indicates if button has a name
        /// </summary>
        public bool HasName
        {
            get
            {
                // An empty name counts as no name, so Validate and the version 119 name field
                // treat "" and null alike.
                return (Name != null && Name.Length > 0);
            }
        }

        /// <summary>
        /// reciprocal property to EncloseeButton
        /// </summary>
        public TitanButton ChildButton
        {
            get { return EncloseeButton; }
            set { EncloseeButton = value; }
        }

        /// <summary>
        /// reciprocal property to EncloserButton
        /// </summary>
        public TitanButton ParentButton
        {
            get { return EncloserButton; }
            set { EncloserButton = value; }
        }

        /// <summary>
        /// indicates if this button is enclosed by a parent button
        /// </summary>
        public bool IsChild
        {
            // Only the encloser link is checked; a button read from disk gets this link after the
            // whole board has been read, so it is false during Read.
            get { return (EncloserButton != null); }
        }

        /// <summary>
        /// indicates if this button encloses a child button
        /// </summary>
        public bool IsParent
        {
            get { return (EncloseeButton != null); }
        }

        /// <summary>
        /// indicates if button has actions
        /// </summary>
        public bool HasActions
        {
            get
            {
                return (ActionList != null && ActionList.Count > 0);
            }
        }

        /// <summary>
        /// The number of actions for this button
        /// </summary>
        public int ActionCount
        {
            get
            {
                if (ActionList != null)
                {
                    return ActionList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// indicates if button has items
        /// </summary>
        public bool HasItems
        {
            get
            {
                return (ItemList != null && ItemList.Count > 0);
            }
        }

        /// <summary>
        /// The number of items for this button
        /// </summary>
        public int ItemCount
        {
            get
            {
                if (ItemList != null)
                {
                    return ItemList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// see if button is freeform
        /// </summary>
        public bool IsFreeform
        {
            get
            {
                return (VertexCount > 0);
            }
        }

        /// <summary>
        /// see if button is flagged as hidden
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return HasFlag(TitanButtonFlag.Hidden);
            }
            set
            {
                SetFlag(TitanButtonFlag.Hidden, value);
            }
        }

        /// <summary>
        /// see if button is flagged as disabled
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return HasFlag(TitanButtonFlag.Disabled);
            }
            set
            {
                SetFlag(TitanButtonFlag.Disabled, value);
            }
        }

        /// <summary>
        /// see if button is flagged as unselectable
        /// </summary>
        public bool IsUnselectable
        {
            get
            {
                return HasFlag(TitanButtonFlag.Unselectable);
            }
            set
            {
                SetFlag(TitanButtonFlag.Unselectable, value);
            }
        }

        /// <summary>
        /// see if button is flagged as movable (sprite)
        /// </summary>
        public bool IsMovable
        {
            get
            {
                return HasFlag(TitanButtonFlag.Sprite);
            }
        }

        /// <summary>
        /// see if button is flagged as sterile
        /// </summary>
        public bool IsSterile
        {
            get
            {
                return HasFlag(TitanButtonFlag.Sterile);
            }
        }

        /// <summary>
        /// see if button is flagged as a target
        /// </summary>
        public bool IsTarget
        {
            get
            {
                return HasFlag(TitanButtonFlag.Target);
            }
        }

        /// <summary>
        /// see if button is transparent
        /// </summary>
        public bool IsTransparent
        {
            get
            {
                // This sentinel is compared as a raw value, so any other colour with the same
                // alpha still counts as opaque.
                return (BodyColor == 0xff000001);
            }
        }

        /// <summary>
        /// see if button is invisible
        /// </summary>
        public bool IsInvisible
        {
            get
            {
                if (BodyColor == 0xff000001)
                {
                    // A transparent body alone is not enough; the outline must also be missing,
                    // either through the same sentinel border colour or a zero thickness.
                    if ((BorderColor == 0xff000001) || (Thickness == 0))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// indicates if this button has a keycode
        /// </summary>
        public bool HasButtonKey
        {
            get
            {
                return KeyCode != -1;
            }
        }


        /// <summary>
        /// see if button is a hotspot
        /// </summary>
        public bool IsHotspot
        {
            get
            {
                // A hotspot must be invisible, hold no items and not be a target; beyond that, a
                // freeform shape always qualifies, while a rectangle qualifies only with a zero
                // corner setting.
                if (IsInvisible && (ItemCount == 0) && !IsTarget)
                {
                    if (IsFreeform == true)
                    {
                        return true;
                    }
                    else
                    {
                        if (Corner == 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TitanButton()
        {
            ButtonType = TitanButtonType.Action;
            BoundingBox = new Rectangle(0, 0, 0, 0);
            BodyColor = 0xffffffff;
            BorderColor = 0x00000000;
            // Validate treats an odd thickness as a dashed outline, so this even default gives a
            // solid border.
            Thickness = 1100;
            // -1 means no key; HasButtonKey tests for exactly this value.
            KeyCode = -1;
            StopScanType = TitanStopScanType.None;
            VertexCount = 0;
            Flags = 0;
            Name = "";

            // ActionList starts out null, not empty, so action code must go through HasActions or
            // ActionCount.
            ItemList = new List<TitanItem>();
        }

        /// <summary>
        /// recalculate the revised coordinates for view
        /// </summary>
        public void RecalculateViewCoordinates(ITextMeasurementService textMeasurementService)
        {
            // Item text layout depends on the button, so the button box is converted before its
            // items.
            ViewBoundingBox = TitanBoard.RecalculateCoordinates(BoundingBox);

            foreach (TitanItem item in ItemList)
            {
                item.RecalculateViewCoordinates(this, textMeasurementService);
            }
        }

        /// <summary>
        /// see if button has a flag
        /// </summary>
        public bool HasFlag(TitanButtonFlag buttonFlag)
        {
            return ((Flags & (int)buttonFlag) != 0);
        }

        /// <summary>
        /// toggle a flag
        /// </summary>
        public void SetFlag(TitanButtonFlag buttonFlag, bool setFlag)
        {
            if (setFlag)
            {
                Flags |= (int)buttonFlag;
            }
            else
            {
                // Clearing a flag leaves every other bit in Flags as it was.
                Flags &= (~(int)buttonFlag);
            }
        }

        /// <summary>
        /// read TitanButton from disk
        /// </summary>
        public void Read(BinaryReader br, TitanBoard currentBoard, short version)
        {
            // Fields are read in exactly the order Write emits them for the same version, and each
            // version gate here must match the one in Write.
            if (version >= 119)
            {
                Name = TitanHelper.ReadPointerString(br);
            }

            ButtonType = (TitanButtonType)br.ReadInt32();
            Rectangle boundingBox = new Rectangle();
            boundingBox.X = br.ReadInt32();
            boundingBox.Y = br.ReadInt32();
            // The file stores right and bottom edges, so width and height come from subtracting.
            // For example, left 100 and right 350 give a width of 250.
            boundingBox.Width = br.ReadInt32() - boundingBox.X;
            boundingBox.Height = br.ReadInt32() - boundingBox.Y;
            BoundingBox = boundingBox;

            short buttonIndex = br.ReadInt16();
            // Index 0 and negative values both mean no link. The dictionaries get the index, and
            // it is turned into a button reference once every button on the board exists. A
            // duplicate key from Add throws.
            if (buttonIndex > 0)
            {
                //set the encloser button later after all buttons are read
                currentBoard.EncloserDictionary.Add(this, buttonIndex);
            }

            buttonIndex = br.ReadInt16();
            if (buttonIndex > 0)
            {
                //set the enclosee button later after all buttons are read
                currentBoard.EncloseeDictionary.Add(this, buttonIndex);
            }

            buttonIndex = br.ReadInt16();
            if (buttonIndex > 0)
            {
                //set the where next button later after all buttons are read
                currentBoard.WhereNextDictionary.Add(this, buttonIndex);
            }

            Sequence = br.ReadInt16();
            Corner = br.ReadInt32();
            BodyColor = TitanHelper.ReadColor(br);
            Thickness = br.ReadInt32();
            BorderColor = TitanHelper.ReadColor(br);
            IsShadowed = br.ReadByte() != 0;

            if (version >= 107)
            {
                VertexCount = br.ReadInt32();
            }

            UsageCount = br.ReadInt32();

            //to support version 106 and freeform buttons
            if (version == 106)
            {
                // In version 106 the vertex count sits in the slot that later versions use for the
                // usage count, so the value is moved and the usage count is reset.
                VertexCount = UsageCount;
                UsageCount = 0;
            }

            if (version >= 118)
            {
                Flags = br.ReadInt32();
            }

            KeyCode = br.ReadInt32();
            InCustomSequence = br.ReadByte() != 0;
            StopScanType = (TitanStopScanType)br.ReadInt16();

            if (ButtonType == TitanButtonType.Message)
            {
                // The message display belongs to the board, so each Message button replaces any
                // display read before it.
                currentBoard.MessageDisplay = new TitanMessage();
                currentBoard.MessageDisplay.Read(br, version);
            }

            int i;

            // read vertices if freeform
            if (VertexCount > 0)
            {
                // A freeform shape needs VertexCount point pairs straight after the fixed fields;
                // a wrong count shifts every later read.
                Vertices = new Point[VertexCount];

                for (i = 0; i < VertexCount; i++)
                {
                    Vertices[i] = new Point(br.ReadInt32(), br.ReadInt32());
                }
            }

            //see if the next byte is the TitanStatus
            if (br.ReadByte() != 0)
            {
                Status = new TitanStatus();
                Status.Read(br, this, version);
            }

            //read button items
            int itemCount = br.ReadInt32();

            if (itemCount > 0)
            {
                // When the count is zero or negative, the list built by the constructor is kept,
                // so ItemList stays non-null after Read.
                ItemList = new List<TitanItem>(itemCount);

                for (i = 0; i < itemCount; i++)
                {
                    ItemList.Add(TitanItem.CreateAndRead(br, version));
                }
            }

            //read button actions
            Int16 actionCount = br.ReadInt16();

            if (actionCount > 0)
            {
                ActionList = new List<TitanAction>(actionCount);

                for (Int16 actionIndex = 0; actionIndex < actionCount; actionIndex++)
                {
                    TitanAction action = new TitanAction();
                    action.Read(br, version);
                    ActionList.Add(action);
                }
            }
        }

        /// <summary>
        /// write TitanButton to disk
        /// </summary>
        public void Write(BinaryWriter bw, TitanBoard currentBoard, short version)
        {
            //write current button name
            if (version >= 119)
            {
                TitanHelper.WritePointerString(bw, Name);
            }

            bw.Write((int)ButtonType);
            bw.Write(BoundingBox.X);
            bw.Write(BoundingBox.Y);
            // The edges are written back as right and bottom, the reverse of Read.
            bw.Write(BoundingBox.X + BoundingBox.Width);
            bw.Write(BoundingBox.Y + BoundingBox.Height);

            //if encloser - save index of button in board
            if (EncloserButton == null)
            {
                bw.Write((Int16)0);
            }
            else
            {
                // Indexes are 1-based, as Read resolves them; 0 means no link (also when the
                // linked button is not in ButtonList, where IndexOf gives -1).
                bw.Write((Int16)(currentBoard.ButtonList.IndexOf(EncloserButton) + 1));
            }

            //if encloses - save index of button in board
            if (EncloseeButton == null)
            {
                bw.Write((Int16)0);
            }
            else
            {
                bw.Write((Int16)(currentBoard.ButtonList.IndexOf(EncloseeButton) + 1));
            }

            //if whereNext - save index of button in board
            if (WhereNextButton == null)
            {
                bw.Write((Int16)0);
            }
            else
            {
                bw.Write((Int16)(currentBoard.ButtonList.IndexOf(WhereNextButton) + 1));
            }

            bw.Write((Int16)Sequence);
            bw.Write(Corner);
            TitanHelper.WriteColor(bw, BodyColor);
            bw.Write(Thickness);
            TitanHelper.WriteColor(bw, BorderColor);
            TitanHelper.WriteBoolean(bw, IsShadowed);

            if (version >= 107)
            {
                bw.Write(VertexCount);
            }

            bw.Write(version == 106 ? VertexCount : UsageCount);

            if (version >= 118)
            {
                bw.Write(Flags);
            }

            bw.Write(KeyCode);
            TitanHelper.WriteBoolean(bw, InCustomSequence);
            bw.Write((Int16)StopScanType);

            //write if message
            if (ButtonType == TitanButtonType.Message)
            {
                // This writes the board's shared message display, so the same data goes out for
                // every Message button.
                currentBoard.MessageDisplay.Write(bw, version);
            }

            //write vertices for freehand
            if (VertexCount > 0)
            {
                // Vertices must hold at least VertexCount points; VertexCount is written, not
                // Vertices.Length.
                for (int i = 0; i < VertexCount; i++)
                {
                    bw.Write(Vertices[i].X);
                    bw.Write(Vertices[i].Y);
                }
            }

            //write if has status
            if (Status == null)
            {
                TitanHelper.WriteBoolean(bw, false);
            }

            if (Status != null)
            {
                TitanHelper.WriteBoolean(bw, true);
                Status.Write(bw, this, version);
            }

            //write items
            if (ItemList == null)
            {
                // A null list and an empty list are both written as a count of zero.
                bw.Write((int)0);
            }
            else
            {
                bw.Write(ItemList.Count);
            }

            if ((ItemList != null) && (ItemList.Count > 0))
            {
                foreach (TitanItem item in ItemList)
                {
                    item.Write(bw, version);
                }
            }

            //write actions
            bw.Write((Int16)ActionCount);

            if (ActionCount > 0)
            {
                foreach (TitanAction action in ActionList)
                {
                    action.Write(bw, version);
                }
            }
        }

        /// <summary>
        /// validate this button in preparation for saving
        /// </summary>
        public bool Validate(Int16 version, bool skipWarnings)
        {
            bool result = true;

            if (ButtonType == TitanButtonType.Symbolate)
            {
                if (version < 109)
                {
                    result = false;
                    TitanBoard.AddWarning("No symbolate support");
                }
            }

            if (VertexCount > 0)
            {
                if (version < 106)
                {
                    result = false;
                    TitanBoard.AddWarning("No freeform button support");
                }
            }

            //see if button has name
            if (Name != null && Name.Length > 0)
            {
                if (version < 119)
                {
                    result = false;

                    // Bits 0x20 and 0x40 change only the warning text; the result is false either
                    // way.
                    if ((Flags & (int)TitanButtonFlag.Sprite) != 0 || (Flags & (int)TitanButtonFlag.Target) != 0)
                    {
                        TitanBoard.AddWarning("No support for movable buttons");
                    }
                    else
                    {
                        TitanBoard.AddWarning("No support for named buttons");
                    }
                }
            }

            // Dummy buttons are exempt, so their flags are written to versions that have no flag
            // field.
            if (ButtonType != TitanButtonType.Dummy)
            {
                if (version < 118)
                {
                    if (Flags != 0)
                    {
                        result = false;
                        TitanBoard.AddWarning("No button flag support");
                    }
                }
            }

            // An odd thickness marks a dashed border. For example, 1101 is dashed and 1100 is
            // solid.
            if (Thickness % 2 == 1)
            {
                if (version < 106)
                {
                    result = false;
                    TitanBoard.AddWarning("No support for dashed lines or borders");
                }
            }

            // With skipWarnings, checking stops at the first failed level, so fewer warnings are
            // added.
            if (!result & skipWarnings)
            {
                return false;
            }

            //validate items
            if (ItemList != null)
            {
                foreach (TitanItem item in ItemList)
                {
                    result &= item.Validate(version, skipWarnings);
                }
            }

            if (!result & skipWarnings)
            {
                return false;
            }

            //validate actions
            if (ActionCount > 0)
            {
                foreach (TitanAction action in ActionList)
                {
                    result &= action.Validate(this, version, skipWarnings);

                    if (!result & skipWarnings)
                    {
                        return false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// get the level for this button
        /// </summary>
        /// <returns></returns>
        public int GetLevel()
        {
            int level = 0;

            if (EncloserButton == null)
            {
                return (0);
            }

            // The nesting depth grows by one for each encloser. A cycle among encloser links would
            // recurse without end.
            level = EncloserButton.GetLevel() + 1;
            return (level);
        }

        /// <summary>
        /// add an item to the button
        /// </summary>
        public void AddItem(TitanItem titanItem)
        {
            if (ItemList == null)
            {
                ItemList = new List<TitanItem>();
            }

            ItemList.Add(titanItem);
        }

        /// <summary>
        /// get the first text item for button
        /// </summary>
        public TitanTextItem GetFirstTextItem()
        {
            return GetTextItem(0);
        }

        /// <summary>
        /// get next text item for button
        /// </summary>
        public TitanTextItem GetTextItem(int targetIndex)
        {
            //no items
            if (ItemList == null)
            {
                return null;
            }

            //step thru items
            int textIndex = 0;

            // targetIndex counts text items only and skips other item types; an index past the
            // last one gives null.
            foreach (TitanItem item in ItemList)
            {
                //is it a text item
                if (item is TitanTextItem)
                {
                    //return match
                    if (textIndex == targetIndex)
                    {
                        return (TitanTextItem)item;
                    }

                    //increment
                    textIndex++;
                }
            }

            return null;
        }

        /// <summary>
        /// gets the first graphic
        /// </summary>
        public TitanItem GetFirstGraphicItem()
        {
            return GetGraphicItem(0);
        }

        /// <summary>
        /// get next graphic item
        /// </summary>
        public TitanItem GetGraphicItem(int targetIndex)
        {
            //no items
            if (ItemList == null)
            {
                return null;
            }

            //step thru items
            int graphicIndex = 0;

            // Both metafile and bitmap items count as graphics, in list order.
            foreach (TitanItem item in ItemList)
            {
                //is it a graphic item
                if (item is TitanMetafileItem || item is TitanBitmapItem)
                {
                    //return match
                    if (graphicIndex == targetIndex)
                    {
                        return item;
                    }

                    //increment
                    graphicIndex++;
                }
            }

            return null;
        }

        /// <summary>
        /// get the first metafile item
        /// </summary>
        public TitanMetafileItem GetFirstMetafileItem()
        {
            //no items
            if (ItemList == null)
            {
                return null;
            }

            //step thru items to find matching type
            foreach (TitanItem item in ItemList)
            {
                if (item is TitanMetafileItem)
                {
                    return ((TitanMetafileItem)item);
                }
            }

            return null;
        }

        /// <summary>
        /// get the first bitmap item
        /// </summary>
        public TitanBitmapItem GetFirstBitmapItem()
        {
            //no items
            if (ItemList == null)
            {
                return null;
            }

            //step thru items to find matching type
            foreach (TitanItem item in ItemList)
            {
                if (item is TitanBitmapItem)
                {
                    return ((TitanBitmapItem)item);
                }
            }

            return null;
        }

        /// <summary>
        /// see if this button is enclosed by a button
        /// </summary>
        public bool IsEnclosedBy(TitanButton button)
        {
            if (button == null)
            {
                return (false);
            }

            if (!button.BoundingBox.Contains(BoundingBox))
            {
                return (false);
            }

            //don't count if the boxes coincide
            if ((button.BoundingBox.Left == BoundingBox.Left) &&
                 (button.BoundingBox.Top == BoundingBox.Top) &&
                 (button.BoundingBox.Right == BoundingBox.Right) &&
                 (button.BoundingBox.Bottom == BoundingBox.Bottom))
            {
                return (false);
            }

            return (true);
        }

        public override string ToString()
        {
            if (Name != null)
            {
                return string.Format("{0} {1}", Name, BoundingBox);
            }
            // A null name falls back to the box alone; an empty name still takes the first format.
            return string.Format("{0})", BoundingBox);
        }
    }
}
