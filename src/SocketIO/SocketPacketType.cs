/*
 * The two packet kinds, EVENT and ACK.
 */
namespace SocketIO
{
    public enum SocketPacketType
    {
        EVENT,
        ACK
    }
}
