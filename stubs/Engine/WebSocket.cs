// Replacement of the WebSocket helper that the socket code uses, built on ClientWebSocket.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class WebSocket
{
    readonly Uri url;
    readonly ClientWebSocket socket = new ClientWebSocket();
    readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
    Task sending = Task.CompletedTask;

    public WebSocket(Uri url)
    {
        this.url = url;
    }

    /// <summary>Null until the connection fails or closes.</summary>
    public string error { get; private set; }

    /// <summary>Waits until the socket is open or has failed.</summary>
    public IEnumerator Connect()
    {
        Task connecting = socket.ConnectAsync(url, CancellationToken.None);
        while (!connecting.IsCompleted) yield return null;
        if (connecting.IsFaulted) error = connecting.Exception.InnerException.Message;
        else Receive();
    }

    async void Receive()
    {
        byte[] buffer = new byte[4096];
        MemoryStream message = new MemoryStream();
        try
        {
            WebSocketReceiveResult result;
            while ((result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None)).MessageType != WebSocketMessageType.Close)
            {
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    messages.Enqueue(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                }
            }
            error = "Connection closed";
        }
        catch (Exception e)
        {
            error = e.Message;
        }
    }

    /// <summary>Does nothing while the socket is not open.</summary>
    public void SendString(string text)
    {
        if (socket.State != WebSocketState.Open) return;
        ArraySegment<byte> bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(text));
        sending = sending.ContinueWith(_ => socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
    }

    /// <summary>The next received message, or null.</summary>
    public string RecvString()
    {
        return messages.TryDequeue(out string message) ? message : null;
    }

    public void Close()
    {
        socket.Abort();
    }
}
