using System;
using System.Linq;
using System.Text;
using PelteMex.AseCore.Ast;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.Core;

namespace PelteMex.AseAtom
{
    [ActionAttr(
        null, //resource key of action name
        null, //resource key of action description
        null, //name of action icon
        ActionCategory.System //category of the action
        )]
    public class AtomPerfEvent
    {

        /// <summary>
        /// performance stats - PerfEvent
        /// Executes ase.AtomPerfEvent(eventXml)
        /// </summary>
        ///
        /// <param name="eventXml">
        /// Xml of perf event 
        /// </param>
        [ActionAttr(null, "PerfEvent1_DescriptionKey")]
        public static void PerfEvent(AtomContext context,
            [ActionParam("PerfEvent_eventXml_desc")] string eventXml)
        {
            // Returns without effect when the platform does not support the action, so scripts can
            // call it unconditionally.
            if (!AseType.IsActionSupported(null, "PerfEvent"))
                return;

            // Null or empty input is dropped silently; nothing is sent.
            if (string.IsNullOrEmpty(eventXml))
            {
                return;
            }

            // find the end of the first element and insert the timestamp

            int iFirstGt = 0; // first greater than

            // no sanity checking, assuming it's a well-formed element, with a least an open tag.
            if (eventXml[0] == '<')
            {
                // Scans from the character after '<' for the first space, '/' or '>', which ends
                // the element name; for "<Load a=\"1\"/>" that is index 5, the space.
                for (int i = 1; i < eventXml.Length; i++)
                {
                    char c = eventXml[i];
                    switch (c)
                    {
                        case ' ': // must be start of 2nd element
                        case '/': // must be 1 element xml - <XXX/> end of element
                        case '>': // end of element
                            // Index 0 is the '<' itself, so any match is at least 1 and iFirstGt >
                            // 0 means a split point was found.
                            iFirstGt = i;
                            break;
                        default:
                            // potentially part of the first element name
                            break;
                    }

                    // at the end of the element 'tag', so quit and insert the time
                    if (iFirstGt > 0)
                    {
                        break;
                    }
                }
            }

            // Stays 0 when the text does not start with '<' or has no space, '/' or '>' after it,
            // and then no timestamp is inserted.
            if (iFirstGt > 0)
            {
                // Local time, not UTC, is stamped into the event.
                string evntTm = PelteMex.Core.TextConverter.ToString(DateTime.Now);
                // The extra 11 covers the fixed text " evnttm=\"\"" wrapped around the time value,
                // so the buffer need not grow.
                StringBuilder s = new StringBuilder(eventXml.Length + evntTm.Length + 11);
                s.Append(eventXml, 0, iFirstGt);
                // Inserting right after the element name puts evnttm before any existing
                // attributes: "<Load a=\"1\"/>" becomes "<Load evnttm=\"...\" a=\"1\"/>".
                s.AppendFormat(" evnttm=\"{0}\"", evntTm);
                s.Append(eventXml, iFirstGt, eventXml.Length - iFirstGt);

                context.MainWindow.AppMngr.PerfEventMngr.SendEvent(s.ToString());
            }
            else
            {
                // not an element (shouldn't happen), it's up to the caller to set attribute if they want the behavior of the overloaded method with eventName.
                context.MainWindow.AppMngr.PerfEventMngr.SendEvent(eventXml);
            }
        }

        /// <summary>
        /// performance stats - PerfEvent
        /// Executes ase.AtomPerfEvent(eventXml)
        /// </summary>
        ///
        /// <param name="eventName">
        /// Event name to be used in the log
        /// </param>
        /// <param name="paramList">
        /// necessarily constructed of paired params name name-value
        /// Order should be followed
        /// 1. name
        /// 2. value
        /// </param>
        [ActionAttr(ActionFlags.Default, "PerfEvent2_DescriptionKey")]
        public static void PerfEvent(AtomContext context,
              [ActionParam("PerfEvent_eventName_desc")] string eventName,
              [ActionParam("PerfEvent_paramList_desc")] AseListVar paramList)
        {
            // Checked here as well as in the string overload, so an unsupported action builds no
            // XML.
            if (!AseType.IsActionSupported(null, "PerfEvent"))
            {
                return;
            }

            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            StringBuilder eventXml = new StringBuilder(1024);

            // The name is written as given, without escaping, so it must already be a valid XML
            // element name.
            eventXml.AppendFormat("<{0}", eventName);

            if (paramList != null)
            {
                // required pair-wise parameters
                string[] pair = new string[2];
                // flips pair index
                int iPair = 0;
                // The list is read from index 1 through Count: odd positions are names, even
                // positions are values.
                for (int index = 1; index <= paramList.Count; index++)
                {
                    object element = paramList.GetElement(index);
                    // Null elements become null, and that pair is then skipped by the empty check
                    // below.
                    pair[iPair] = (element == null) ? null : element.ToString();

                    // if we have a full pair, write the attribute, otherwise wait for more
                    if ((iPair == 1) && (!string.IsNullOrEmpty(pair[0]) && !string.IsNullOrEmpty(pair[1])))
                    {
                        // Names are inserted without escaping; values are escaped for use inside
                        // the quoted attribute.
                        eventXml.AppendFormat(" {0}=\"{1}\"", pair[0], System.Security.SecurityElement.Escape(pair[1]));
                    }

                    // flip the indexes
                    iPair = (iPair == 0) ? 1 : 0;
                }
            }

            // Always self-closing, so the string overload finds the space or '/' after the name
            // and inserts the timestamp there.
            eventXml.Append("/>");

            PerfEvent(context, eventXml.ToString());
        }
    }
}
