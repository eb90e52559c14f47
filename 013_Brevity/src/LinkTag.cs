/*
 * A tag that points at another token by ID with a relation kind, where LinkID -1 means no linked
 * token. It builds a display name that resolves sense labels through the model and marks
 * cross-token links with "X". It can also create reference copies and reciprocal tags that share
 * the same TagCore.
 */
namespace Brevity
{
	public class LinkTag : Tag
	{
		protected TagRelationEnum _tagRelation;

		public override TagRelationEnum TagRelation
		{
			get { return _tagRelation; }
			set { _tagRelation = value; }
		}
		protected int _linkID;

		public override int LinkID
		{
			get { return _linkID; }
			set { _linkID = value; }
		}

		public override TagFlavorEnum TagFlavor => TagFlavorEnum.Link;

		//
		// ACCESSORS
		//

		public bool IsCrossTokenLink => RelationTag.IsCrossTokenLink(_tagRelation);



		public LinkTag(TagCore tagCore, int linkID, TagRelationEnum tagRelation)
		{
			TagCore = tagCore;
			LinkID = linkID;
			TagRelation = tagRelation;
		}
		/// <summary>
		/// A null token is stored as LinkID -1.
		/// </summary>
		public LinkTag(TagCore tagCore, Token? linkToken, TagRelationEnum tagRelation)
		{
			TagCore = tagCore;
			if (linkToken == null)
				LinkID = -1;
			else
				LinkID = linkToken.ID;
			TagRelation = tagRelation;
		}

		public override string GetExtendedName(TagCore? limitTagCore, TagNameTypeEnum nameType)
		{
			// -1 shows nothing and other negative IDs show " ???". A sense-compatible relation
			// whose sense is found shows the ID and its label, for example " 7:bank".
			string linkIDAsString = (LinkID < 0) ? " ???" : " " + LinkID.ToString();
			if (LinkID == -1)
				linkIDAsString = "";
			else if ((LinkID >= 0) && (RelationTag.IsRelationCompatibleWithToken(TagRelation, TokenTypeEnum.Sense)))
			{
				Sense? linkSense = TagCore!.ParentTagBoss!.ParentModel!.GetSense(LinkID);
				if (linkSense != null)
					linkIDAsString = $" {LinkID}:{linkSense.SafetyLabel}";
			}
			string tagCoreName = TagCore!.GetCompositeName(limitTagCore, nameType);
			// An empty core name leaves only the relation and the link text.
			if (tagCoreName.Length == 0)
				return $"{TagRelation}{linkIDAsString}";
			else if (RelationTag.IsCrossTokenLink(TagRelation))
				return $"X{tagCoreName} ({TagRelation}{linkIDAsString})";
			else
				return $"{tagCoreName} ({TagRelation}{linkIDAsString})";
		}

		/// <summary>
		/// Creates a new Tag that references the same underlying TagCore and Link as this tag.
		/// Caller must ensure reciprocity.
		/// </summary>
		public override Tag CreateReferenceCopy()
		{
			return new LinkTag(TagCore!, LinkID, TagRelation);
		}

		/// <summary>
		/// Uses the same core with the reciprocal relation and points back at the given token's ID.
		/// </summary>
		public static LinkTag CreateReciprocalTag(Tag tag, Token token)
		{
			TagRelationEnum reciprocal = RelationTag.GetReciprocalTagRelation(tag.TagRelation);
			return new LinkTag(tag.TagCore!, token.ID, reciprocal);
		}

		public override string ToString()
		{
			return GetExtendedName();
		}
	}
}
