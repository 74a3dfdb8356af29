/*
 * Checks two socket behaviours. First, the socket port accepts connections but never replies, so
 * the socket stays opening. While HTTP requests keep getting answered, the test requires exactly
 * one TCP connection over seven seconds. Second, a handler that removes itself while it is being
 * called must not stop a later handler for the same event from running.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SocketIO;
using UnityEngine;
using Xunit;

public class SocketTests
{
    [Fact]
    public void PingsWhileTheSocketOpensStartNoSecondConnection()
    {
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:80/");
        http.Start();
        // This loop closes every HTTP request at once with an empty response.
        Task.Run(() => { while (true) http.GetContext().Response.Close(); });
        // The socket's port takes connections and never answers, so the socket stays opening.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 4560);
        silent.Start();
        List<TcpClient> connections = new List<TcpClient>();
        // Each accepted client is only recorded, never read from or written to.
        Task.Run(() => { while (true) connections.Add(silent.AcceptTcpClient()); });
        Scene.Load();
        Engine.RunUntil(() => false, 7);
        Engine.Quit();
        http.Stop();
        silent.Stop();
        connections.ForEach(c => c.Close());
        // A second socket attempt during the seven seconds would add a second connection here.
        Assert.Single(connections);
    }

    [Fact]
    public void AHandlerMayRemoveItselfWhileCalled()
    {
        using Session s = new Session();
        SocketIOComponent socket = ServerManager.instance.socket;
        int calls = 0;
        // Setting the delegate to null first lets the lambda refer to itself when it calls Off.
        Action<SocketIOEvent> once = null;
        once = e => socket.Off("news", once);
        socket.On("news", once);
        socket.On("news", e => calls++);
        // The test passes only if the second handler still runs after the first one has removed
        // itself.
        s.Send("news", () => calls == 1);
    }
}
