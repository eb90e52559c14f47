/*
 * Plain data node for an activity tree; Children holds nested nodes recursively.
 */
namespace PelteMex.Rubicon.Activities.ActivityBrowser;

public class ActivityTreeNode
{
	public string Type { get; set; }
	public string Name { get; set; }
	public int Id { get; set; }
	public string ThumbnailUrl { get; set; }
	public IEnumerable<ActivityTreeNode> Children { get; set; }
}
