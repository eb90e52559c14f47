/*
 * Wraps the object a tag points at and records what kind of object it is, keeping the tag itself
 * only when that tag is compound.
 */
namespace Brevity
{
        public  class TagReference
        {
            public object TaggedObject { get; set; }
            public TagReferenceType ReferenceType { get; set; }
            public Tag ActualTag { get; set; }   //Only set when the supplied tag is compound
            /// <summary>
            /// Returns null whenever TaggedObject is not a Token, whatever ReferenceType says.
            /// </summary>
            public Token TaggedToken
            {
                get { return TaggedObject as Token; }
            }

            /// <summary>
            /// Constructor just needs the tagged object - the reference type is decided from the type of the object
            /// </summary>
            public TagReference(object taggedObject)
            {
                TaggedObject = taggedObject;
                // The first matching test decides the type, so the order of these checks matters
                // if any of these classes derives from another further down the chain.
                if (taggedObject is Symbol)
                {
                    ReferenceType = TagReferenceType.Symbol;
                }
                else if (taggedObject is Sense)
                {
                    ReferenceType = TagReferenceType.Sense;
                }
                else if (taggedObject is Parteme)
                {
                    ReferenceType = TagReferenceType.Parteme;
                }
                else if (taggedObject is Lexeme)
                {
                    ReferenceType = TagReferenceType.Lexeme;
                }
                else if (taggedObject is Audio)
                {
                    ReferenceType = TagReferenceType.Audio;
                }
                else if (taggedObject is Video)
                {
                    ReferenceType = TagReferenceType.Video;
                }
                else
                {
                    // Any other object, including null, is classified as Unknown because every
                    // type test fails.
                    ReferenceType = TagReferenceType.Unknown;
                }
                ActualTag = null;
            }
 
            /// <summary>
            /// Used when the reference type is known by the caller rather than taken from the type of the tagged object
            /// </summary>
            public TagReference(object taggedObject, TagReferenceType tagReferenceType)
            {
                // The supplied type is stored as given and is not checked against the object's
                // actual type.
                TaggedObject = taggedObject;
                ReferenceType = tagReferenceType;
                ActualTag = null;
            }

            public TagReference(object taggedObject, TagReferenceType tagReferenceType, Tag actualTag)
            {
                TaggedObject = taggedObject;
                ReferenceType = tagReferenceType;
                // A null or non-compound tag is discarded, so ActualTag is non-null only for
                // compound tags.
                if (actualTag != null && actualTag.IsCompound)
                {
                    ActualTag = actualTag;
                }
                else
                {
                    ActualTag = null;
                }
            }

            public override string ToString()
            {
                // TaggedObject must be non-null here, since ToString is called on it directly.
                return TaggedObject.ToString();
            }
        }

}
