/*
 * Holds one scriptable event: either a system event identified by a ScriptEventType, whose name
 * and description come from the type, or a named event with a free-form name and description.
 * Script text is compiled lazily on the first Compile call and cached until Script is set again.
 * Events are read from and written to an "event" XML element carrying name, description, eventType
 * and intrType attributes, with the script as CDATA. A stored interrupt type of Default defers to
 * the per-type table in DefaultInterruptType when the event runs.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using PelteMex.Core;
using ProjectSys;
using PelteMex.Interfaces;

namespace PelteMex.Atom
{
	/// <summary>
	/// Encapsulates a scriptable event.
	/// </summary>
	/// <remarks>
	/// This object is more or less a struct (but isn't as it is not allowed to have a default
	/// constructor in C#).  It is designed to encapsulate information about events available
	/// to a scriptable object.  Has information regarding the event's name, description,
	/// and allows access to the currently defined behavior.
	/// </remarks>
	public sealed class ScriptEvent : ICloneable
	{
		public const string XmlNode_Root = "event";

		public ScriptEventType Type => _type;
		public string Name
		{
			get => _name;
			set => _name = value;
		}
		public string Description
		{
			// System events always report the fixed text from EventDescription, and the setter
			// silently ignores writes for them; only events of type None keep their own
			// description.
			get => (_type == ScriptEventType.None) ? _description : EventDescription(_type);
			set
			{
				if (_type == ScriptEventType.None)
				{
					_description = value;
				}
			}
		}
		public string Script
		{
			get => _script;
			set
			{
				// Clearing the flag makes the next Compile evaluate the new text instead of
				// returning the stale cached tree.
				_script = value;
				_didCompile = false;
			}
		}

		/// <summary>
		/// Page, selection, scan, design, localize and project or activity level events run
		/// Exclusive; drag, target and highlight events run Concurrent, as does any type not
		/// listed, None included.
		/// </summary>
		public static AseInterruptType DefaultInterruptType(ScriptEventType eventType)
		{
			switch (eventType)
			{
				case ScriptEventType.Selected:
				case ScriptEventType.Scanned:
				case ScriptEventType.PageOpen:
				case ScriptEventType.PageClose:
					return AseInterruptType.Exclusive;

				case ScriptEventType.DragStart:
				case ScriptEventType.DragEnter:
				case ScriptEventType.DragLeave:
				case ScriptEventType.DragDrop:
				case ScriptEventType.DragCancel:
					return AseInterruptType.Concurrent;

				case ScriptEventType.TargetStart:
				case ScriptEventType.TargetEnter:
				case ScriptEventType.TargetLeave:
				case ScriptEventType.TargetRemove:
				case ScriptEventType.TargetCancel:
				case ScriptEventType.TargetAdd:
				case ScriptEventType.Highlighted:
					return AseInterruptType.Concurrent;

				case ScriptEventType.Design:
				case ScriptEventType.Localize:
					return AseInterruptType.Exclusive;

				case ScriptEventType.ProjectClose:
				case ScriptEventType.ActivityOpen:
				case ScriptEventType.ActivityClose:
				case ScriptEventType.WordListArrival:
				case ScriptEventType.Reconfigure:
				case ScriptEventType.Configure:
				case ScriptEventType.Scroll:
					return AseInterruptType.Exclusive;

				default:
					return AseInterruptType.Concurrent;
			}
		}

		/// <summary>
		/// These constants are built with bitwise OR, so ScriptEventType is used as a flag set.
		/// </summary>
		public const ScriptEventType AllDragEventTypes =
			ScriptEventType.DragStart | ScriptEventType.DragEnter | ScriptEventType.DragLeave | ScriptEventType.DragDrop | ScriptEventType.DragCancel;
		public const ScriptEventType AllTargetEventTypes =
			ScriptEventType.TargetStart | ScriptEventType.TargetEnter | ScriptEventType.TargetLeave | ScriptEventType.TargetAdd | ScriptEventType.TargetRemove | ScriptEventType.TargetCancel;
		public const ScriptEventType AllActivityEventTypes =
			ScriptEventType.ActivityOpen | ScriptEventType.ActivityClose;

		/// <summary>
		/// Types without a fixed text, None included, get an empty string.
		/// </summary>
		private static string EventDescription(ScriptEventType eventType)
		{
			switch (eventType)
			{
				case ScriptEventType.Selected:
					return "Occurs on an object when it is selected with the mouse.";
				case ScriptEventType.Scanned:
					return "Occurs on an object when it is scanned.";
				case ScriptEventType.PageOpen:
					return "Occurs on an object when the page is opened.";
				case ScriptEventType.PageClose:
					return "Occurs on an object when the page is closed.";
				case ScriptEventType.DragStart:
					return "Occurs on a draggable object when you start to drag it.";
				case ScriptEventType.DragEnter:
					return "Occurs on a draggable object when it enters the area over a target.";
				case ScriptEventType.DragLeave:
					return "Occurs on a draggable object when it leaves the area over a target.";
				case ScriptEventType.DragDrop:
					return "Occurs on a draggable object when it is dropped into a target.";
				case ScriptEventType.DragCancel:
					return "Occurs on a draggable object when you cancel dragging it, either by pressing the ESC key, or dropping the object where there is no target.";
				case ScriptEventType.TargetStart:
					return "Occurs on a target when you start dragging one of its objects.";
				case ScriptEventType.TargetEnter:
					return "Occurs on a target when a dragged object enters the area over it.";
				case ScriptEventType.TargetLeave:
					return "Occurs on a target when a dragged object leaves the area over it.";
				case ScriptEventType.TargetAdd:
					return "Occurs on a target when an object is dropped into it.";
				case ScriptEventType.TargetRemove:
					return "Occurs on a target when one of its objects is dropped into another target.";
				case ScriptEventType.TargetCancel:
					return "Occurs on a target when you cancel dragging one of its objects, either by pressing the ESC key, or dropping the object where there is no target.";
				case ScriptEventType.Highlighted:
					return "Occurs on an object when it is highlighted by the mouse or by a selection method.";
				case ScriptEventType.Design:
					return "Occurs when triggered by the designer.";
				case ScriptEventType.Localize:
					return "Occurs when triggered by the localizer.";
				case ScriptEventType.ProjectClose:
					return "Occurs when the project exits play-mode.  Note: executes for all parent folders of the current page.";
				case ScriptEventType.ActivityOpen:
					return "Occurs when a page is opened from a different folder than the current page.  Note: executes only for parent folder of the new current page.";
				case ScriptEventType.ActivityClose:
					return "Occurs when a page is opened from a different folder than the current page.  Note: executes only for parent folder of the previous current page.";
				case ScriptEventType.WordListArrival:
					return "Occurs when a word list arrives from Boardmaker Achieve.  Note: executes for all parent folders of the current page.";
				case ScriptEventType.Configure:
					return "Occurs when triggered by the SendConfigureEvent action.";
				case ScriptEventType.Reconfigure:
					return "Occurs when triggered by the SendReconfigureEvent action.";
				case ScriptEventType.Scroll:
					return "Occurs when triggered by the scrolling.";
			}
			return "";
		}

		/// <summary>
		/// Named events start with the Exclusive interrupt type and _type left at its default
		/// value.
		/// </summary>
		public ScriptEvent(string name, string script)
		{
			_name = name;
			_script = script;
			_interruptType = AseInterruptType.Exclusive;
		}

		/// <summary>
		/// System events take the enum text as their name and start with Default, so
		/// DefaultInterruptType decides at run time.
		/// </summary>
		public ScriptEvent(ScriptEventType atomEvents, string script) : this(atomEvents.ToString(), script)
		{
			_type = atomEvents;
			_interruptType = AseInterruptType.Default;
		}

		/// <summary>
		/// On a failed parse the object is left partly filled and error is true; callers must check
		/// error before using it.
		/// </summary>
		public ScriptEvent(IXPathNavigable eventNodeNavigable, out bool error)
		{
			XPathNavigator eventNode = eventNodeNavigable.CreateNavigator();
			_name = eventNode.GetAttribute("name", string.Empty);
			_description = eventNode.GetAttribute("description", string.Empty);

			// Determine the event type
			// (Ignore any "older" file formats - anything without an "eventType" attribute.)
			var newEventType = eventNode.GetAttribute("eventType", string.Empty);
			// A missing eventType attribute leaves _type at its default and keeps the name read
			// from the name attribute.
			if (newEventType.Length > 0)
			{
				// Enum.IsDefined with a string matches a single member name exactly, so unknown or
				// differently cased names are rejected as errors.
				if (!Enum.IsDefined(typeof(ScriptEventType), newEventType))
				{
					error = true;
					return;
				}

				// If the conversion yields None, the name from the name attribute is kept;
				// otherwise the name is forced to the type's text.
				_type = (ScriptEventType)TextConverter.Enum(typeof(ScriptEventType), newEventType, ScriptEventType.None);
				if (_type != ScriptEventType.None)
				{
					_name = _type.ToString();
				}
			}

			// A missing intrType attribute hands an empty string to TextConverter, with Default as
			// the fallback.
			_interruptType = (AseInterruptType)TextConverter.Enum(typeof(AseInterruptType), eventNode.GetAttribute("intrType", string.Empty), AseInterruptType.Default);

			// Only a first child that is a text node supplies the script; in the XPath model the
			// CDATA written by WriteSettings reads back as text.
			if (eventNode.MoveToFirstChild())
			{
				if (eventNode.NodeType == XPathNodeType.Text)
					_script = eventNode.Value;
			}

			// Reached only on the success path; the early return above leaves error true.
			error = false;
		}

		public AseInterruptType GetExecInterruptType()
		{
			if (_interruptType == AseInterruptType.Default)
				return DefaultInterruptType(_type);
			return _interruptType;
		}

		/// <summary>
		/// Column comes before row in the path; for an owner path P, a named event Foo at col 2 row
		/// 1 gives P\EFoo\X2\Y1, while a system event with numeric type value n gives P\Un\X2\Y1.
		/// </summary>
		public string GetRefPath(IScriptEventOwner owner, int row, int col)
			=> $"{owner.GetRefPath()}{((_type == ScriptEventType.None) ? ("\\E" + Name) : ("\\U" + (int)_type))}\\X{col}\\Y{row}";

		public void IncrementReferences(MpsContext context, IScriptEventOwner owner)
		{
			// Compile returns the cached tree when one exists, and the reference is always
			// registered at row 0, column 0.
			context.IncrementScriptReferences(Compile(context), GetRefPath(owner, 0, 0));
		}

		public AstNode Compile(MpsContext context)
		{
			// A null context returns null without touching the cache or the compiled flag.
			if (context == null)
				return null;
			return Compile(context.Evaluator);
		}

		public AstNode Compile(AseEvaluator evaluator)
		{
			// The flag is set before evaluating, so a null result is cached as well and is not
			// retried until Script changes; a null evaluator returns whatever was cached, which
			// may be null.
			if (evaluator != null && !_didCompile)
			{
				_didCompile = true;
				AstScriptBlock block = evaluator.EvaluateScript(_script);
				// The compiled block carries the event's name, which for system events is the type
				// text.
				if (block != null)
					block.ScriptName = Name;
				_execNode = block;
			}
			return _execNode;
		}

		/// <remarks>Not intended to be a general-purpose "equals" function - generally the map to a model will see differences that this implementation will not take into consideration.</remarks>
		public bool IsLike(ScriptEvent otherEvent)
		{
			if (otherEvent == null)
				return false;
			// Only name (ordinal, case-sensitive) and type are compared; script, description and
			// interrupt type are not.
			return Name == otherEvent.Name && Type == otherEvent.Type;
		}

		public void WriteSettings(XmlWriter writer)
		{
			// Events with null or empty scripts write nothing at all, so they are absent when the
			// file is read back.
			if (_script == null || _script.Length <= 0)
			{
				return;
			}

			writer.WriteStartElement(XmlNode_Root);
			writer.WriteAttributeString("version", _currentVersion);
			writer.WriteAttributeString("name", _name);
			writer.WriteAttributeString("description", _description);
			writer.WriteAttributeString("eventType", _type.ToString());
			writer.WriteAttributeString("intrType", _interruptType.ToString());
			writer.WriteCData(_script);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The compiled tree and the compiled flag are not copied, so the clone compiles again on
		/// first use.
		/// </summary>
		public object Clone()
		{
			var newEvent = new ScriptEvent(_name, (_script == null) ? null : (string)_script.Clone());
			newEvent._type = _type;
			newEvent._interruptType = _interruptType;
			newEvent._description = _description;
			// For system types the clone's name is reset to the type text, matching what the type
			// constructor would give.
			if (_type > ScriptEventType.None)
				newEvent.Name = _type.ToString();
			return newEvent;
		}

		public const string ThisObjectName = "thisObject";
		public const string DragObjectName = "dragObject";
		public const string TargetObjectName = "targetObject";
		public const string IsMouseName = "isMouse";
		public const string IsHighlightName = "isHighLight";
		public const string ActivityNameName = "thisActivityName";
		public const string WordListIdName = "wordListId";
		public const string Value1Name = "value1";
		public const string Value2Name = "value2";

		/// <summary>
		/// Written as the version attribute of each event element.
		/// </summary>
		private readonly string _currentVersion = "1.0";
		private ScriptEventType _type;
		private string _name;
		private string _description = "";
		private string _script;

		// ASE BEHAVIOR
		private bool _didCompile;
		/// <summary>
		/// Cached result of the last evaluation; valid only while _didCompile is true.
		/// </summary>
		private AstNode _execNode;
		private AseInterruptType _interruptType;
	}
}
