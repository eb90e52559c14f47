/*
 * Keeps an owner's script events in two dictionaries: system events keyed by ScriptEventType and
 * named events keyed by case-insensitive name. Add routes each event by whether its type is above
 * None, and the two indexers read a script or create or update the matching event. Enumeration
 * yields an event for each type flag the owner supports, creating empty placeholders along the
 * way, and then the named events. Save, Clone, IncrementReferences and export discovery walk both
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseCore.Engine;
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.Atom
{
	public sealed class ScriptEvents : IEnumerable<ScriptEvent>
	{
		/// <summary>
		/// Without an owner no system type is supported, so enumeration yields only named events.
		/// </summary>
		public ScriptEventType SupportedTypes => (_owner == null) ? ScriptEventType.None : _owner.SupportedEventTypes;

		public string this[ScriptEventType eventIdx]
		{
			get
			{
				if (_systemEvents.TryGetValue(eventIdx, out ScriptEvent script))
					return script.Script;
				return null;
			}
			// Setting a type that has no event creates one through the type constructor, so it
			// starts with the Default interrupt type; even a null value creates an entry.
			set
			{
				if (_systemEvents.TryGetValue(eventIdx, out ScriptEvent script))
				{
					script.Script = value;
				}
				else
				{
					script = new ScriptEvent(eventIdx, value);
					_systemEvents.Add(eventIdx, script);
				}
			}
		}

		public string this[string nameIdx]
		{
			get
			{
				if (_namedEvents.TryGetValue(nameIdx, out ScriptEvent script))
					return script.Script;
				return null;
			}
			// A new named event gets the Exclusive interrupt type; a null name makes the
			// dictionary throw ArgumentNullException.
			set
			{
				if (_namedEvents.TryGetValue(nameIdx, out ScriptEvent script))
				{
					script.Script = value;
				}
				else
				{
					script = new ScriptEvent(nameIdx, value);
					_namedEvents.Add(nameIdx, script);
				}
			}
		}

		public const string XmlNode_Root = "events";

		public ScriptEvents(IScriptEventOwner owner)
		{
			_owner = owner;
			_systemEvents = new Dictionary<ScriptEventType, ScriptEvent>();
#pragma warning disable CA1854
			// Named lookups ignore case, so "Foo" and "foo" refer to the same event.
			_namedEvents = new Dictionary<string, ScriptEvent>(StringComparer.OrdinalIgnoreCase);
#pragma warning restore CA1854
		}

		public ScriptEvents(IScriptEventOwner owner, IXPathNavigable eventsNodeNavigable) : this(owner)
		{
			// Only element children named "event", in any case, are read; events whose parse
			// reports an error are skipped.
			XPathNodeIterator iter = eventsNodeNavigable.CreateNavigator().SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				if (string.Equals(iter.Current.Name, ScriptEvent.XmlNode_Root, StringComparison.OrdinalIgnoreCase))
				{
					ScriptEvent parsedEvent = new ScriptEvent(iter.Current, out bool parseError);
					if (parsedEvent != null && !parseError)
						Add(parsedEvent);
				}
			}
		}

		/// <summary>
		/// Enumeration has a side effect: each supported type without an event gets an empty
		/// placeholder stored in _systemEvents. For example, SupportedTypes of Selected|PageOpen
		/// yields those two events, existing or new, then each named event.
		/// </summary>
		public IEnumerator<ScriptEvent> GetEnumerator()
		{
			// Standard ScriptEvent enumeration:
			var defaultValues = (ScriptEventType[])Enum.GetValues(typeof(ScriptEventType));
			var selfDefaultType = this.SupportedTypes;
			for (int i = 0; i < defaultValues.Length; i++)
			{
#pragma warning disable CA1416 // Checks for platform compatibility (not applicable to netStandard dll?)
				if ((selfDefaultType & defaultValues[i]) != 0)
#pragma warning restore CA1416
					yield return this.AlwaysGetEvent(defaultValues[i]);
			}

			// Object specific ScriptEvent enumeration:
			foreach (var pair in _namedEvents)
				yield return pair.Value;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Save(XmlWriter outputWriter)
		{
			// Placeholders count here, so after an enumeration Save can write an empty "events"
			// element even though each empty event writes nothing.
			if (_namedEvents.Count <= 0 && _systemEvents.Count <= 0)
			{
				return;
			}

			outputWriter.WriteStartElement(XmlNode_Root);
			outputWriter.WriteAttributeString("version", _currentVersion);
			// Named events are written before system events.
			foreach (ScriptEvent script in _namedEvents.Values)
			{
				script.WriteSettings(outputWriter);
			}
			foreach (ScriptEvent script in _systemEvents.Values)
			{
				script.WriteSettings(outputWriter);
			}
			outputWriter.WriteEndElement();
		}

		public ScriptEvents Clone(IScriptEventOwner forOwner)
		{
			// A null target owner keeps the current owner; each event is cloned, so compiled state
			// is not carried over.
			if (forOwner == null)
				forOwner = _owner;
			var newEvents = new ScriptEvents(forOwner);
			foreach (ScriptEvent script in _systemEvents.Values)
				newEvents.Add((ScriptEvent)script.Clone());
			foreach (ScriptEvent script in _namedEvents.Values)
				newEvents.Add((ScriptEvent)script.Clone());
			return newEvents;
		}

		public bool HasScript(ScriptEventType eventIdx)
		{
			// True only when a system event of that type exists and holds a non-empty script.
			return (!string.IsNullOrEmpty(this[eventIdx]));
		}

		public AseInterruptType GetInterruptType(ScriptEventType eventIdx)
		{
			var scriptEvent = GetEvent(eventIdx);
			// An absent event reports Default rather than looking up the per-type table.
			if (scriptEvent == null)
				return AseInterruptType.Default;
			return scriptEvent.GetExecInterruptType();
		}

		public ScriptEvent GetEvent(ScriptEventType eventIdx)
		{
			if (_systemEvents.TryGetValue(eventIdx, out ScriptEvent script))
				return script;
			return null;
		}

		public ScriptEvent GetValidEvent(ScriptEventType eventIdx)
		{
			var scriptEvent = GetEvent(eventIdx);
			// An event that exists with an empty or null script counts as absent here.
			if (scriptEvent != null && (!string.IsNullOrEmpty(scriptEvent.Script)))
				return scriptEvent;
			return null;
		}

		public ScriptEvent GetEvent(string nameIdx)
		{
			if (_namedEvents.TryGetValue(nameIdx, out ScriptEvent script))
				return script;
			return null;
		}

		public void Add(ScriptEvent eventToAdd)
		{
			// An existing event with the same key is replaced, and named keys match regardless of
			// case.
			if (eventToAdd.Type > ScriptEventType.None)
				_systemEvents[eventToAdd.Type] = eventToAdd;
			else
				_namedEvents[eventToAdd.Name] = eventToAdd;
		}

		public void IncrementReferences(MpsContext context)
		{
			foreach (ScriptEvent script in _systemEvents.Values)
				script.IncrementReferences(context, _owner);
			foreach (ScriptEvent script in _namedEvents.Values)
				script.IncrementReferences(context, _owner);
		}

		public void DiscoverExportDependencies(Atom atom, IExportDiscovery exportDiscovery)
		{
			foreach (ScriptEvent script in _systemEvents.Values)
				exportDiscovery.AddScript(script.Script);
			foreach (ScriptEvent script in _namedEvents.Values)
				exportDiscovery.AddScript(script.Script);
		}

		/// <summary>
		/// Appends the action to the specified event type in the script string.
		/// </summary>
		/// <remarks>
		/// Appends the action at the end of the script string, but if a new-line is not the last character in the script string, then a new-line is first appended to the script string.
		/// </remarks>
		/// <param name="atomEvents">EventType to which to append the action.</param>
		/// <param name="newAction">Action string of the script to append.</param>
		public bool AppendActionToEvent(ScriptEventType atomEvents, string newAction)
		{
			// Examples: an empty script "" becomes "b"; "a" becomes "a\nb"; "a\n" becomes "a\nb".
			// The method always returns true.
			var script = this[atomEvents];
			if (script == null || script.Length <= 0)
			{
				this[atomEvents] = newAction;
			}
			else
			{
				var lastChar = script[script.Length - 1];
				if (lastChar == '\r' || lastChar == '\n')
				{
					this[atomEvents] = script + newAction;
				}
				else
				{
					this[atomEvents] = script + "\n" + newAction;
				}
			}
			return true;
		}

		private const string _currentVersion = "1.0";

		private IScriptEventOwner _owner;
		private Dictionary<ScriptEventType, ScriptEvent> _systemEvents;
		private Dictionary<string, ScriptEvent> _namedEvents;

		private ScriptEvent AlwaysGetEvent(ScriptEventType eventType)
		{
			// Creates an empty system event and stores it so later calls return the same instance.
			var script = this.GetEvent(eventType);
			if (script == null)
			{
				script = new ScriptEvent(eventType, "");
				_systemEvents[eventType] = script;
			}
			return script;
		}

	}
}
