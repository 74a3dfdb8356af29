/*
 * Gathers callbacks in one static delegate shared by every instance, and runs them when the app
 * resumes, not when it pauses.
 */
using System;
using UnityEngine;

public class ApplicationPauseWatcher : MonoBehaviour
{
    private static Action onAppUnPause;

    public static void RegisterOnAppUnPause(Action action)
    {
        onAppUnPause += action;
    }

    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            ActionsManager.RunAction(onAppUnPause);
        }
    }
}
