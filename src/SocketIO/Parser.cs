namespace SocketIO
{
    public class Parser
    {
        /// <summary>
        /// Reads an event packet's [name, data] array.
        /// </summary>
        public SocketIOEvent Parse(JSONObject json)
        {
            return new SocketIOEvent(json[0].str, json.Count > 1 ? json[1] : null);
        }
    }
}
