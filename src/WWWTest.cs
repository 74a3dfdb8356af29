/*
 * Fetches a ping page over HTTP in an endless chain of coroutines. After each success it logs the
 * seconds since the previous success and the largest gap so far; a failure is logged and does not
 * reset the timer, so the next gap includes it. runInBackground keeps the chain running while the
 * app is unfocused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WWWTest : MonoBehaviour {

    DateTime last;
    double max;

	// Use this for initialization
	void Start () {
        StartCoroutine(Test());
        last = DateTime.Now;

        Application.runInBackground = true;
	}
	
    IEnumerator Test()
    {
        WWW www = new WWW("http://ping-test.example/ping.php");

        yield return www;

        if(www.error != null)
        {
            Debug.LogError("Ping failed: " + www.error);
        }
        else
        {
            var diff = (DateTime.Now - last).TotalSeconds;

            if(diff > max)
            {
                max = diff;
            }

            Debug.Log("Ping ok time: " + diff + " max: " + max);

            last = DateTime.Now;
        }

        StartCoroutine(Test());
    }
}
