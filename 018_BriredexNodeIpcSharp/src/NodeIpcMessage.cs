/*
 * Wire envelope: type names the message and data holds an id plus the payload as a JSON string, so
 * the payload is JSON inside JSON. EventName parses type ignoring case, giving Unknown when
 * parsing fails.
 */
using System;
using Newtonsoft.Json;

namespace Briredex.NodeIpcSharp
{
    public class NodeIpcMessageData
    {
        public string id;

        public string message;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class NodeIpcMessage
    {
        public string type;
        public NodeIpcMessageData data;

        public NodeIpcEventName EventName
        {
            get
            {
                if (Enum.TryParse(type, ignoreCase: true, out NodeIpcEventName eventName))
                {
                    return eventName;
                }

                return NodeIpcEventName.Unknown;
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
