using ProjectSys;

namespace ProjectSys
{
	public class NewProjectData
	{
		public string SrcFilename { get; set; }

		// when not using a template, use the user-supplied file name
		public string DestFilename { get; set; }

		public ProjectFileType Type { get; set; }
	}
}
