/*
 * Models a key=value tag whose key comes from a shared TagCore; construction may register the
 * value with that core, and the displayed name joins the core's composite name with the value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Brevity
    {
    //-----------------------------------------------------------------------------
    /// <summary>
    /// Value Tag = "key=value".
    /// </summary>
    public class ValueTag : Tag
        {
        public override string Value { get; set; }

        //-----------------------------------------------------------------------------

        /// <summary>
        /// A value tag is the class representing a tag of format "key=value".
        /// </summary>
        public override TagFlavorEnum TagFlavor
            {
            get { return TagFlavorEnum.Value; }
            }

        //-----------------------------------------------------------------------------
        public ValueTag(TagCore tagCore, string value)
            : base()
            {
            TagCore = tagCore;
            Value = value;

            // Only a core that keeps a value dictionary and is not a composite label records the
            // value.
            if (tagCore.UseValueDictionary && !tagCore.IsCompositeLabel)
                {
                tagCore.AddValueToDictionary(value);
                }
            }

        //-----------------------------------------------------------------------------
        public override string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
            {
            string compositeName = TagCore.GetCompositeName(limitTagCore, nameType);

            // With no composite name only the value is shown: name "color" and value "red" give
            // "color=red", while an empty name gives just "red".
            if (compositeName.Length == 0)
                {
                return string.Format("{0}", Value);
                }
            else
                {
                return string.Format("{0}={1}", compositeName, Value);
                }
            }

        //-----------------------------------------------------------------------------
        public override Tag CreateReferenceCopy()
            {
            // The copy shares the same TagCore, and since it goes through the constructor the
            // value is registered with that core again.
            return new ValueTag(TagCore, Value);
            }

        //-----------------------------------------------------------------------------
        public override string ToString()
            {
            // Delegates to the parameterless GetExtendedName overload inherited from Tag.
            return GetExtendedName();
            }
        }
    }
