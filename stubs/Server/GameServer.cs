// Stand-in for the game server; the real one is not rebuilt. It prints every message it receives,
// answers by itself only what brings a session up, and sends every line typed on its input to every
// client. Usage: dotnet run --project stubs/Server [host], host 127.0.0.1 by default.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class GameServer
{
    public readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();

    readonly TcpListener http;
    readonly TcpListener sockets;
    readonly List<WebSocket> clients = new List<WebSocket>();
    readonly ConcurrentDictionary<string, string> ids = new ConcurrentDictionary<string, string>();
    readonly TaskCompletionSource stopped = new TaskCompletionSource();

    public GameServer(string host)
    {
        http = new TcpListener(IPAddress.Parse(host), 80);
        sockets = new TcpListener(IPAddress.Parse(host), 4560);
    }

    public static void Main(string[] args)
    {
        GameServer server = new GameServer(args.Length > 0 ? args[0] : "127.0.0.1");
        server.Start();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) server.Send(line);
        }) { IsBackground = true }.Start();
        server.stopped.Task.Wait();
    }

    public void Start()
    {
        http.Start();
        sockets.Start();
        Serve(http, Answer);
        Serve(sockets, Connect);
        Console.WriteLine("Game server stand-in: HTTP on " + http.LocalEndpoint + ", WebSocket on " + sockets.LocalEndpoint);
    }

    /// <summary>Closes every connection and stops listening.</summary>
    public void Stop()
    {
        lock (clients)
        {
            clients.ForEach(c => c.Abort());
            clients.Clear();
        }
        http.Stop();
        sockets.Stop();
        Console.WriteLine("Game server stand-in stopped");
        stopped.TrySetResult();
    }

    /// <summary>Sends the line as it is to every connected client.</summary>
    public void Send(string line)
    {
        lock (clients) clients.ForEach(c => Send(c, line));
    }

    static void Send(WebSocket client, string message)
    {
        try
        {
            lock (client) client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }
        catch (Exception e)
        {
            Console.WriteLine("Send failed: " + e.Message);
        }
    }

    static async void Serve(TcpListener listener, Func<TcpClient, Task> handle)
    {
        try
        {
            while (true) _ = handle(await listener.AcceptTcpClientAsync());
        }
        catch (Exception)
        {
            // stopped
        }
    }

    /// <summary>The request's lines up to the blank line; any host name is taken.</summary>
    static async Task<string[]> ReadRequest(NetworkStream stream)
    {
        StreamReader reader = new StreamReader(stream);
        List<string> lines = new List<string>();
        string line;
        while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync())) lines.Add(line);
        return lines.ToArray();
    }

    static async Task Answer(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            string path = (await ReadRequest(stream))[0].Split(' ')[1].Split('?')[0];
            bool known = path == "/ping.php" || path == "/checkServer.php";
            string body = known ? "ok" : "not found";
            string status = known ? "200 OK" : "404 Not Found";
            await stream.WriteAsync(Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body));
        }
    }

    async Task Connect(TcpClient tcp)
    {
        NetworkStream stream = tcp.GetStream();
        string key = Array.Find(await ReadRequest(stream), l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Substring(18).Trim();
        string accept = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        await stream.WriteAsync(Encoding.UTF8.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
        WebSocket client = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
        lock (clients) clients.Add(client);
        byte[] buffer = new byte[65536];
        bool first = true;
        try
        {
            WebSocketReceiveResult result;
            while ((result = await client.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
            {
                string message = Encoding.UTF8.GetString(buffer, 0, result.Count);
                Console.WriteLine("received: " + message);
                received.Enqueue(message);
                if (first)
                {
                    long seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 1, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                    Send(client, "serverData|{\"timeStr\":\"" + seconds + "\"}");
                    first = false;
                }

                if (message == "Ping") Send(client, "Pong");
                else if (message.StartsWith("LoginGuest|") || message.StartsWith("ResetGuest|")) Send(client, Login(message));
                else if (message.StartsWith("KillServer")) Stop();
            }
        }
        catch (Exception)
        {
            // the client went away
        }
        lock (clients) clients.Remove(client);
    }

    /// <summary>The id is kept per device; ResetGuest gives the device a new one.</summary>
    string Login(string message)
    {
        JsonNode request = JsonNode.Parse(message.Substring(message.IndexOf('|') + 1));
        string device = (string)request["uniqueId"];
        string id = message.StartsWith("ResetGuest") ? ids[device] = NewId(device + DateTime.Now.Ticks) : ids.GetOrAdd(device, NewId);
        JsonObject login = new JsonObject { ["id"] = id, ["name"] = (string)request["name"], ["chips"] = 1000, ["notes"] = new JsonArray() };
        return "login|" + login.ToJsonString();
    }

    static string NewId(string seed)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant().Substring(0, 24);
    }
}
