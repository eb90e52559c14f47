/*
 * Pairs a TagRefType with an untyped object. Both values are set by the constructor and can be
 * changed afterwards.
 */
namespace PelteMex.LWData
{
	public class TagReference
	{
		TagRefType tagType;
		object tagObject;

		public TagRefType TagType
		{
			get { return tagType; }
			set { tagType = value; }
		}

		public object TagObject
		{
			get { return tagObject; }
			set { tagObject = value; }
		}

		public TagReference(TagRefType typ, object tobj)
		{
			tagType = typ;
			tagObject = tobj;
		}
	}
}
