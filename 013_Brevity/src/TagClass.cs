/*
 * Defines a tag class: a tag whose flags describe what its tags may carry, and which also acts as
 * the root of a tree of branch tags built from backslash-separated names. AddCompositeTag walks or
 * extends that tree one segment at a time through AddTagCore. Binary save, load and skip must read
 * and write the same fields in the same order, and only the load registers the class with its
 * TagBoss. The XML pair writes flags as optional attributes, then names, then child tags, and
 * reads them back by attribute name.
 */
using System;

namespace Brevity;

public class TagClass : TagCore
{
    // a tag class holds the specific "personality data" about a tag. All instances of the same class have the same id
    public TagTypeEnum TagType { get; set; }

    public TagFocusEnum TagFocus { get; set; }

    public bool SupportsValue { get; set; }
    public bool SupportsRelation { get; set; }
    public bool SupportsLink { get; set; }
    public bool SupportsMembership { get; set; }


    public bool AreBranchesAssignable { get; set; }

    /// <summary>
    /// True when at least one of the four capability flags is set; the non-short-circuit | still
    /// yields a plain boolean OR here.
    /// </summary>
    public bool SupportsCompound => SupportsValue | SupportsRelation | SupportsLink | SupportsMembership;

    public TagRelationClassEnum TagRelationClass { get; set; }

    public bool UsesReferences { get; set; }

    public TagClass(TagBoss tagBoss) : base(tagBoss)
    {
        // A tag class is its own class, so the inherited TagClass reference points back at this
        // instance.
        TagClass = this;

        SupportsMembership = false;
        SupportsValue = false;
        SupportsRelation = false;
        SupportsLink = false;

        IsExclusive = false;

        AreBranchesAssignable = false;
    }

    public bool HasFocus(TagFocusEnum targetTagFocus)
    {
        // Bitwise flag test: true when TagFocus shares any bit with the target, not only when it
        // holds all of the target's bits.
        return (TagFocus & targetTagFocus) != 0;
    }

    /// <summary>
    /// Returns the tag created for the last path segment; each earlier segment's result becomes the
    /// parent of the next.
    /// </summary>
    public TagCore AddCompositeTag(string headlessCompositeTagName, TagCore leafTagCore)
    {
        TagCore newLeafTagCore = null;
        // A name with no backslash gives one segment, so the loop runs once; an empty string also
        // gives one empty segment.
        var tagNameSplit = headlessCompositeTagName.Split('\\');

        var currentTagCore = (TagCore)this;

        // Percolate through each branch...
        for (var i = 0; i < tagNameSplit.Length; i++)
        {
            var nameStr = tagNameSplit[i];

            // Only the final segment uses the supplied leaf. For "A\B\C" with a leaf, A is added
            // under this class, B under A, and the leaf goes under B named "LeafClass:A\B\C",
            // carrying the whole headless path rather than just "C".
            if ((leafTagCore != null) && (i == tagNameSplit.Length - 1))
            {
                // When a leaf tag core is given, the leaf is named "ClassName:CompositeName".
                var improvedCompositeName = $"{leafTagCore.TagClass.Name}:{headlessCompositeTagName}";

                newLeafTagCore = currentTagCore.AddTagCore(leafTagCore, improvedCompositeName);
            }
            else
            {
                newLeafTagCore = currentTagCore.AddTagCore(nameStr);
            }

            currentTagCore = newLeafTagCore;
        }

        return newLeafTagCore;
    }

    public TagCore AddCompositeTag(string headlessCompositeTagName)
    {
        //Note, the leafTagCore is null
        return AddCompositeTag(headlessCompositeTagName, null);
    }

    public override void SaveToBinary(System.IO.BinaryWriter bw, int version, SerializationContext context)
    {
        // The field order here is the file format; LoadFromBinary and SkipFromBinary read it back
        // in exactly this order.
        bw.Write(FullName);
        bw.Write((int)TagFocus);
        bw.Write((int)TagType);
        bw.Write(SupportsValue);
        bw.Write(SupportsRelation);

        // TagRelationClass is written only when relations are supported, so readers must test the
        // same flag before reading it.
        if (SupportsRelation)
        {
            bw.Write((int)TagRelationClass);
        }

        bw.Write(SupportsLink);
        bw.Write(SupportsMembership);
        bw.Write(UsesReferences);
        bw.Write(AreBranchesAssignable);

        SaveGutsToBinary(bw, version, context);
    }

    public override void LoadFromBinary(System.IO.BinaryReader br, int version, SerializationContext context)
    {
        FullName = br.ReadString();
        TagFocus = (TagFocusEnum)br.ReadInt32();
        TagType = (TagTypeEnum)br.ReadInt32();
        SupportsValue = br.ReadBoolean();
        SupportsRelation = br.ReadBoolean();

        if (SupportsRelation)
        {
            TagRelationClass = (TagRelationClassEnum)br.ReadInt32();
        }

        SupportsLink = br.ReadBoolean();
        SupportsMembership = br.ReadBoolean();
        UsesReferences = br.ReadBoolean();
        AreBranchesAssignable = br.ReadBoolean();

        // The stored flag was read only to keep the stream in step; every class loaded from binary
        // ends with UsesReferences false.
        UsesReferences = false;

        LoadGutsFromBinary(br, version, context);

        // Registration with the TagBoss happens only after all fields and the base data are read.
        ParentTagBoss.AddTagCore(TagCore);
    }

    /// <summary>
    /// Consumes the same bytes as LoadFromBinary and still assigns the fields, but never registers
    /// the class with the TagBoss.
    /// </summary>
    public override void SkipFromBinary(System.IO.BinaryReader br, int version)
    {
        FullName = br.ReadString();
        TagFocus = (TagFocusEnum)br.ReadInt32();
        TagType = (TagTypeEnum)br.ReadInt32();
        SupportsValue = br.ReadBoolean();
        SupportsRelation = br.ReadBoolean();

        if (SupportsRelation)
        {
            TagRelationClass = (TagRelationClassEnum)br.ReadInt32();
        }

        SupportsLink = br.ReadBoolean();
        SupportsMembership = br.ReadBoolean();
        UsesReferences = br.ReadBoolean();
        AreBranchesAssignable = br.ReadBoolean();

        UsesReferences = false;

        SkipGutsFromBinary(br, version);
    }

    public void SaveToXML(System.Xml.XmlWriter xw, SerializationContext context)
    {
        xw.WriteStartElement("TagClass");

        xw.WriteAttributeString("CompositeName", GetCompositeName());
        xw.WriteAttributeString("Focus", TagFocus.ToString());
        xw.WriteAttributeString("Type", TagType.ToString());

        // Flag attributes are written only when true; on load a missing attribute simply leaves
        // that property unchanged.
        if (SupportsValue)
        {
            xw.WriteAttributeString("Value", SupportsValue.ToString());
        }

        if (SupportsRelation)
        {
            xw.WriteAttributeString("Relation", SupportsRelation.ToString());
            xw.WriteAttributeString("RelationClass", TagRelationClass.ToString());
        }

        if (SupportsLink)
        {
            xw.WriteAttributeString("Link", SupportsLink.ToString());
        }

        if (SupportsMembership)
        {
            xw.WriteAttributeString("Membership", SupportsMembership.ToString());
        }

        if (UsesReferences)
        {
            xw.WriteAttributeString("UsesReferences", UsesReferences.ToString());
        }

        SaveGutsToXML(xw, context);

        // XmlWriter accepts attributes only before element content, so this attribute can follow
        // SaveGutsToXML only while that call writes no child content.
        xw.WriteAttributeString("AreBranchesAssignable", AreBranchesAssignable.ToString());

        if ((FullNameList != null) && (FullNameList.Count > 0))
        {
            foreach (var tc in FullNameList) tc.SaveToXML(xw);
        }

        // Children are written after the name elements, and each receives this class as its
        // context.
        if (ChildCount > 0)
        {
            foreach (var child in ChildList)
            {
                child.SaveToXML(xw, this, null, context);
            }
        }

        xw.WriteEndElement();
    }

    public static void LoadFromXML(System.Xml.XmlNode node, TagBoss tagBoss, SerializationContext context)
    {
        // A node without a CompositeName attribute makes the indexer return null, so this line
        // throws.
        var CompositeName = node.Attributes["CompositeName"].Value;

        // The cast assumes CreateTagCore returns a TagClass; the Generic type passed here is
        // replaced if a Type attribute follows.
        var tagCore = (TagClass)tagBoss.CreateTagCore(CompositeName, Brevity.TagTypeEnum.Generic);

        foreach (System.Xml.XmlAttribute xa in node.Attributes)
        {
            switch (xa.Name)
            {
                case "Focus":
                    {
                        tagCore.TagFocus = (Brevity.TagFocusEnum)Enum.Parse(typeof(TagFocusEnum), xa.Value);
                        break;
                    }
                case "Type":
                    {
                        tagCore.TagType = (Brevity.TagTypeEnum)Enum.Parse(typeof(TagTypeEnum), xa.Value);
                        break;
                    }
                case "Value":
                    {
                        tagCore.SupportsValue = Convert.ToBoolean(xa.Value);
                        break;
                    }
                case "Relation":
                    {
                        tagCore.SupportsRelation = Convert.ToBoolean(xa.Value);
                        break;
                    }
                case "RelationClass":
                    {
                        tagCore.TagRelationClass = (Brevity.TagRelationClassEnum)Enum.Parse(typeof(TagRelationClassEnum), xa.Value);
                        break;
                    }
                // "Token" is read as another name for the Link flag.
                case "Token":
                case "Link":
                    {
                        tagCore.SupportsLink = Convert.ToBoolean(xa.Value);
                        break;
                    }
                case "Membership":
                    {
                        tagCore.SupportsMembership = Convert.ToBoolean(xa.Value);
                        break;
                    }
                case "AreBranchesAssignable":
                    {
                        tagCore.AreBranchesAssignable = Convert.ToBoolean(xa.Value);
                        break;
                    }
                case "UsesReferences":
                    {
                        tagCore.UsesReferences = Convert.ToBoolean(xa.Value);
                        break;
                    }
                // Already used to create the class above, so it is skipped here rather than
                // falling through to the default.
                case "CompositeName":
                    {
                        break;
                    }
                default:
                    {
                        // Any attribute not named above is passed to the base class, matching what
                        // SaveGutsToXML wrote.
                        tagCore.LoadGutsFromXML(xa);
                        break;
                    }
            }
        }

        foreach (System.Xml.XmlNode xn in node.SelectNodes("Name"))
        {
            var tc = TextInLanguage.LoadFromXML(xn);
            tagCore.AddFullName(tc);
        }

        // Child tags are loaded through the TagBoss, not attached here directly, so their
        // placement depends on TagCore.LoadFromXML.
        foreach (System.Xml.XmlNode xn in node.SelectNodes("TagCore"))
        {
            Brevity.TagCore.LoadFromXML(xn, tagBoss, context);
        }
    }
}
