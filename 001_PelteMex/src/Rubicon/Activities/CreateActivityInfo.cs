/*
 * Carries the inputs for creating an activity: the file name, creation path, optional source file,
 * project type, page size, optional background color, whether to add a new page and that page's
 * name.
 */
using System.Drawing;
using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
	public class CreateActivityInfo
	{
		public string FileName { get; set; }
		public string CreationPath { get; set; }
		public string FromFileName { get; set; }
		public ProjectFileType Type { get; set; }
		public Size Size { get; set; }
		public Color? BackgroundColor { get; set; }
		public bool CreateNewPage { get; set; }
		public string NewPageName { get; set; }
		public string TempFile { get; set; }
		public ActivityContentType ContentType { get; set; }
	}
}
