/*
 * Runs an optional callback, with or without one argument, and does nothing when the callback is
 * null.
 */
using System;

public static class ActionsManager
{
    public static void RunAction(Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public static void RunAction<T>(Action<T> action, T value)
    {
        if (action != null)
        {
            action(value);
        }
    }
}
