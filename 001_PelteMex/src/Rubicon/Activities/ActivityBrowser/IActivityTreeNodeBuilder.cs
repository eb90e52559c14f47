/*
 * Contract for building an activity tree from a root project.
 */
using ProjectSys;

namespace PelteMex.Rubicon.Activities.ActivityBrowser;

public interface IActivityTreeNodeBuilder
{
	ActivityTreeNode BuildTree(MpsRootProject rootProject, bool setupOnly, bool includeThumbnails);
}
