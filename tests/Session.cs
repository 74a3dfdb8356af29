/*
 * A test fixture that sends console output to an in-memory log, starts the in-process game server
 * on loopback and loads the scene. By default it also waits until the server has received a
 * GetRanking message. Tests then step the engine with Until or Frames, read the messages the
 * server received, tap the scene and push lines from the server. Dispose quits the engine and then
 * stops the server. Parallel test runs are off because Console.Out and the scene are shared by the
 * whole process.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The example's scene with the game server stand-in in-process; logged in unless asked not to be.</summary>
public sealed class Session : IDisposable
{
    public readonly GameServer server = new GameServer("127.0.0.1");
    readonly StringWriter log = new StringWriter();
    readonly TextWriter writer;

    public Session(bool login = true)
    {
        writer = TextWriter.Synchronized(log);
        // Log reads this buffer while holding a lock on the same writer.
        Console.SetOut(writer);
        server.Start();
        Scene.Load();
        // A logged-in session is ready only once GetRanking has arrived, so the constructor blocks
        // until then or fails after the timeout.
        if (login) Wait("GetRanking");
    }

    public string Log { get { lock (writer) return log.ToString(); } }

    public void Until(Func<bool> condition)
    {
        // Each wait gets up to 15 seconds of engine time and then fails the test with "timed out".
        Assert.True(Engine.RunUntil(condition, 15), "timed out");
    }

    public void Frames(double seconds)
    {
        // The condition is never true, so the engine always runs for the whole period.
        Engine.RunUntil(() => false, seconds);
    }

    public int Count(string message)
    {
        // This is a prefix match, so "SendGameAction" also counts lines such as
        // "SendGameAction|{...}".
        return server.received.Count(m => m.StartsWith(message));
    }

    /// <summary>Waits for a message that starts with the text and gives the last such.</summary>
    public string Wait(string message)
    {
        Until(() => Count(message) > 0);
        // Until has already seen at least one match, so Last cannot throw here.
        return server.received.Last(m => m.StartsWith(message));
    }

    public void Tap(string line)
    {
        Scene.Tap(line);
    }

    public void Send(string line, Func<bool> until)
    {
        server.Send(line);
        Until(until);
    }

    public static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    public static bool Shown(string name)
    {
        return GameObject.Find(name).activeSelf;
    }

    public void Dispose()
    {
        Engine.Quit();
        server.Stop();
    }
}
