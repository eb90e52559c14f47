/*
 * Describes a designer tool: its type is fixed at construction, while key, class, atom definition,
 * op type, flags and a created-atom callback stay settable.
 */
namespace PelteMex.AppManager
{
	public class DesignTool
	{
		public DesignTool( DesignToolType type )
		{
			Type = type;
		}

		public System.Action<Atom.Atom> ConfigureCreatedAtom;

		public string Key {get; set;}
		public string Class {get; set;}
		public string AtomDefinition {get; set;}
		public DesignToolType Type {get;}
		public DesignOpType OpType {get; set;}
		public bool IsRepeatable {get; set;}
		public bool IsDefaultTool {get; set;}
		public bool IsPowerUser { get; set; }
	}
}
