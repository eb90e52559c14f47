/*
 * Base for payload messages: IPCMessage wraps the instance in a NodeIpcMessage whose type is the
 * short runtime class name, e.g. "UpdateAvailable", and whose data holds ClientId plus the
 * instance as camel-case JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Briredex.NodeIpcSharp
{
    public class IMessage
    {
        /// <summary>
        /// Shared by every subclass and created on first use.
        /// </summary>
        private static JsonSerializerSettings? _settings;

        [JsonIgnore] public string ClientId { get; set; }

        public string UserIdentifier { get; set; }

        private static JsonSerializerSettings GetSerializerSettings()
        {
            if (_settings == null)
            {
                _settings ??= new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };
            }

            return _settings;
        }

        /// <summary>
        /// JsonIgnore keeps this out of the payload; serializing it would call SerializeObject on
        /// the same instance again.
        /// </summary>
        [JsonIgnore] public NodeIpcMessage IPCMessage => new()
        {
            type = GetType().Name,
            data = FactoryData()
        };

        private NodeIpcMessageData FactoryData()
        {
            return new NodeIpcMessageData
            {
                id = ClientId,
                message = JsonConvert.SerializeObject(this, GetSerializerSettings())
            };
        }
    }
}
