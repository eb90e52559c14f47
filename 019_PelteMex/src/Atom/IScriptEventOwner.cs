/*
 * Owner of script events: its names, supported and default event types, project folder and a
 * reference path.
 */
using ProjectSys;

namespace PelteMex.Atom;

public interface IScriptEventOwner
{
	string Name { get; }

	string FriendlyObjectName { get; }
	
	ScriptEvents Events { get; }
		
	ScriptEventType SupportedEventTypes { get; }

	ScriptEventType DefaultEventType { get; }
	
	MpsFolder ProjectFolder { get; }

	string GetRefPath();
}
