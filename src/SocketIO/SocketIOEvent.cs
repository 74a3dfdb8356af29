/*
 * A named event with an optional JSON payload, built by SocketIOComponent from each incoming frame
 * and passed to every handler registered for that name; the one-argument constructor leaves data
 * null.
 */
#pragma warning disable 618


namespace SocketIO
{
    public class SocketIOEvent
    {
        #region Interface

        public string name { get; set; }
        public JSONObject data { get; set; }

        #endregion

        #region Constructors
        public SocketIOEvent(string name)
            : this(name, null)
        {
        }

        public SocketIOEvent(string name, JSONObject data)
        {
            this.name = name;
            this.data = data;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("[SocketIOEvent: name={0}, data={1}]", name, data);
        }
    }
}
