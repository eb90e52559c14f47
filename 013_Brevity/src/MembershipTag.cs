using System;

namespace Brevity
{
    public class MembershipTag : Tag
    {
        protected float _membership;

        /// <summary>
        /// Membership 0 to 1 fills the two low digits, with higher membership giving a lower score.
        /// For example, Index 3 and membership 0.75 give 300 + (int)24.75 = 324, and membership 1
        /// gives 300. A membership outside 0 to 1 spills into a neighbouring index's range.
        /// </summary>
        public override int AdjustedIndexScore
        {
            // multiply the underlying "index" by 100 to leave 99
            // values. We need at least 60 values below 0 or
            // the tags with indexes smaller than 60 will start to
            // feel the effect of membership...see RemoveRedundantsInTagResults()
            // for how important that is...
            // multiply by 100 in case membership is ever 
            // more meaningful?
            get { return TagCore.Index * 100 + (int)((1 - Membership) * 99); }
        }
        public override TagFlavorEnum TagFlavor
        {
            get { return TagFlavorEnum.Membership; }
        }

        public override float Membership
        {
            get { return _membership; }

            set { _membership = value; }
        }

        public MembershipTag(TagCore tagCore, float membership)
        {
            TagCore = tagCore;
            Membership = membership;
        }

        public override string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            string coreString = TagCore.GetCompositeName(limitTagCore, nameType);

            // When the composite name is empty, only the value is printed. F2 follows the current
            // culture, so the decimal separator can vary.
            if (coreString.Length == 0)
            {
                return string.Format("{0:F2}", _membership);
                
            }
            else
            {
                return string.Format("{0}={1:F2}", coreString, _membership);
         
            }

        }

        /// <summary>
        /// The copy shares the same TagCore object and takes the current membership.
        /// </summary>
        public override Tag CreateReferenceCopy()
        {
            return new MembershipTag(TagCore, Membership);
        }
    }
}
