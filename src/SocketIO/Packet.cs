/*
 * One socket packet: its JSON, its packet type and its id.
 */
namespace SocketIO
{
    public class Packet
    {
        public JSONObject json;
        public SocketPacketType socketPacketType;
        public int id;
    }
}
