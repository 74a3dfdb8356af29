/*
 * Pairs a packet id with the callback for its reply and the local time the Ack was made; Invoke
 * hands the reply JSON to that callback.
 */
using System;

namespace SocketIO
{
    public class Ack
    {
        public int packetId;
        public DateTime time;

        private Action<JSONObject> action;

        public Ack(int packetId, Action<JSONObject> action)
        {
            this.packetId = packetId;
            this.action = action;
            time = DateTime.Now;
        }

        public void Invoke(JSONObject ev)
        {
            action.Invoke(ev);
        }
    }
}
