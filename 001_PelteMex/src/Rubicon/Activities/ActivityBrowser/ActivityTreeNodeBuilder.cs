/*
 * Builds a node tree from a root project. BuildTree makes the Root node, then AddChildren walks
 * each folder recursively, turning pages and projects into nodes. ShouldAddNode supplies the
 * filter, which under setupOnly keeps only records with setup variables.
 */
using PelteMex.Rubicon.Images;
using ProjectSys;
using DataManager;

namespace PelteMex.Rubicon.Activities.ActivityBrowser;

public class ActivityTreeNodeBuilder : IActivityTreeNodeBuilder
{
	public ActivityTreeNode BuildTree(MpsRootProject rootProject, bool setupOnly, bool includeThumbnails)
	{
		// Replace strips every ".bpf" from the name, e.g. "Math.bpf" becomes "Math".
		return new ActivityTreeNode
		{
			Type = "Root",
			Id = rootProject.RecordID,
			Children = AddChildren(rootProject, setupOnly, includeThumbnails),
			Name = rootProject.Name.Replace(".bpf", "")
		};
	}

	private IEnumerable<ActivityTreeNode> AddChildren(DataFolder folder, bool setupOnly, bool includeThumbnails)
	{
		var children = new List<ActivityTreeNode>();
		// Records that pass the filter but are neither a page nor a project fall through the
		// switch and are not added.
		foreach (var record in folder.Where(ShouldAddNode(setupOnly)))
		{
			switch (record)
			{
				case MpsPage page:
					children.Add(new ActivityTreeNode
					{
						Name = page.Name,
						Type = "Page",
						Id = page.RecordID,
						ThumbnailUrl = includeThumbnails ? page.LoadThumbnailRaw().ToImageDataUrl() : null,
						Children = AddChildren(page, setupOnly, includeThumbnails)

					});
					break;

				case MpsProject project:
					{
						children.Add(new ActivityTreeNode
						{
							Name = project.Name,
							Type = "Project",
							Id = project.RecordID,
							Children = AddChildren(project, setupOnly, includeThumbnails)

						});
						break;
					}
			}
		}
		return children;
	}

	private Func<DataRecord, bool> ShouldAddNode(bool setupOnly)
	{
		// Without setupOnly every record passes. With it, projects and pages must pass
		// HasSetupVariables, called with different arguments; other records pass.
		return !setupOnly
			? _ => true
			: record =>
			{
				if (record is MpsProject project)
					return project.HasSetupVariables(true);
				if (record is MpsPage page)
					return page.HasSetupVariables(false);
				return true;
			};
	}
}
