/*
 * Plain data folder that adds only its own type identifier, 1021.
 */
using DataManager;

namespace ProjectSys
{
	public class MpsUserFolder : DataFolder
	{
		public override int ObjectTypeID
		{
			get { return 1021; }
		}

		public MpsUserFolder()
		{
		}
	}
}
