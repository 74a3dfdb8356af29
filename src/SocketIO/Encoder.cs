/*
 * An empty class in the SocketIO namespace, with no members.
 */
namespace SocketIO
{
    public class Encoder
    {
    }
}
