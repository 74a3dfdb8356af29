// The start: loads the scene (or, with the argument "ping", only WWWTest), runs the engine
// stand-in's frame loop, and turns each typed line into a tap until "quit".
using System;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "ping") Scene.LoadPing();
        else Scene.Load();

        bool quit = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string typed = line;
                Engine.Post(() =>
                {
                    if (typed.Trim() == "quit") quit = true;
                    else Scene.Tap(typed);
                });
            }
        }) { IsBackground = true }.Start();

        Engine.RunUntil(() => quit, 1e9);
        Engine.Quit();
    }
}
