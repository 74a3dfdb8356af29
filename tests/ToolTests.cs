/*
 * Tests the scene's tools: emoticons, the hidden test-mode speed control, repeated ping failures
 * and the inclusive colour range check. Sprite reads an Image's sprite name, and gives null when
 * no sprite is set.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToolTests
{
    static string Sprite(string name)
    {
        return GameObject.Find(name).GetComponent<Image>().sprite?.name;
    }

    [Fact]
    public void EmoticonClickShowsAndSendsItOnce()
    {
        using Session s = new Session();
        s.Tap("Emoticon2 click");
        Assert.Equal("Emoticon2", Sprite("PlayerEmoticon"));
        // Only the start of the payload is checked, meaning the type and the value 2; anything
        // after the comma is ignored.
        Assert.StartsWith("SendGameAction|{\"action\":{\"type\":\"ShowEmoticon\",\"value\":2,", s.Wait("SendGameAction|"));
        // The opponent's emoticon arrives from the server. The count that follows shows that
        // receiving it did not cause another send.
        s.Send("gameAction|{\"action\":{\"type\":\"ShowEmoticon\",\"value\":1}}", () => Sprite("OpponentEmoticon") == "Emoticon1");
        Assert.Equal(1, s.Count("SendGameAction"));
    }

    [Fact]
    public void TestModeIsHiddenAndSetsTheGameSpeed()
    {
        using Session s = new Session(login: false);
        Assert.False(Session.Shown("TestMode"));
        s.Tap("TestMode GameSpeedChanged 2");
        // Both Unity's time scale and DOTween's time scale must become 2.
        Assert.Equal((2f, 2f), (Time.timeScale, DOTween.timeScale));
    }

    [Fact]
    public void PingTestReportsFailuresAndKeepsTrying()
    {
        StringWriter log = new StringWriter();
        TextWriter writer = TextWriter.Synchronized(log);
        Console.SetOut(writer);
        // No game server is started here, so every ping fails.
        Scene.LoadPing();
        // More than one match means the ping test failed at least twice, so it kept trying after
        // the first failure.
        bool failing = Engine.RunUntil(() => Regex.Matches(log.ToString(), "Error: Ping failed: ").Count > 1, 15);
        Engine.Quit();
        Assert.True(failing);
    }

    [Fact]
    public void ColourRangeIncludesItsBounds()
    {
        float[] min = { 0.1f, 0.2f, 0.3f };
        float[] max = { 0.5f, 0.6f, 0.7f };
        // The bounds are inclusive for each component: 0.1 equals min[0] and 0.7 equals max[2].
        Assert.True(new[] { 0.1f, 0.4f, 0.7f }.IsBetween(min, max));
        // 0.19 is below min[1], which is 0.2.
        Assert.False(new[] { 0.1f, 0.19f, 0.7f }.IsBetween(min, max));
        // 0.71 is above max[2], which is 0.7.
        Assert.False(new[] { 0.1f, 0.4f, 0.71f }.IsBetween(min, max));
    }
}
