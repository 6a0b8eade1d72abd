using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using TMPro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Plays the example's scenes with its commands, and reads the screen as a player does.
static class Play
{
    public static StringWriter Log;
    public static int Served;

    public static void Start(string scene)
    {
        Log = new StringWriter();
        Console.SetOut(Log);
        Served = 0;
        Player.Start(scene);
    }

    public static void Do(string command) => Player.Do(command);
    public static GameObject Find(string name) => Player.Find(name);
    public static T Get<T>(string name) => Find(name).GetComponent<T>();
    public static bool Shown(string name) => Find(name)?.activeInHierarchy == true;
    public static string Text(string name) => Get<TMP_Text>(name).text;
    public static int Score => int.Parse(Text("Score").Substring("Score: ".Length));
    public static WarningSystem Warnings => Get<WarningSystem>("WarningSystem");

    /// Clicks through the intro to the first client.
    public static void StartGame()
    {
        Start("Game");
        Assert.True(NextClient());
    }

    /// Clicks through whatever comes (day panel, story, secretary, warning), taking the first
    /// choice offered, until a client is served or the game is over. True when a client came.
    public static bool NextClient()
    {
        for (int i = 0; i < 100; i++)
        {
            if (Shown("EventPanel")) return true;
            if (Shown("GameOver")) return false;
            Do(Shown("ChoiceButton(Clone)") ? "press ChoiceButton(Clone)" : "click");
        }
        throw new Exception("No client came.");
    }

    public static bool Credit => Text("EventText").StartsWith("CREDIT APPLICATION");
    public static int Age => int.Parse(Regex.Match(Text("EventText"), @"Age\s*: (\d+)").Groups[1].Value);
    public static int Crosses => Shown("HistoryText") ? Text("HistoryText").Count(c => c == '✗') : 0;

    /// The rules as a player applies them to what the panel shows: +1 right, -1 wrong, 0 neutral.
    public static int Verdict(bool approve)
    {
        if (!Credit) return (Age >= 18) == approve ? 1 : -1;
        bool age = Age >= 18 && Age <= 70;
        if (age && Crosses == 1) return 0;
        return (approve ? age && Crosses == 0 : !age || Crosses >= 2) ? 1 : -1;
    }

    /// Approves or declines, checks the score, and runs the given seconds or until all is done.
    public static void Press(bool approve, string seconds = "")
    {
        int expected = Score + Verdict(approve);
        Do((approve ? "press Approve " : "press Decline ") + seconds);
        Assert.Equal(expected, Score);
        Served++;
    }

    /// Serves the client with the decision and waits for the next one.
    public static void Decide(bool approve)
    {
        Press(approve);
        NextClient();
    }

    /// Serves clients rightly (declining the neutral ones) until one fits.
    public static void Until(Func<bool> fits)
    {
        NextClient();
        for (int i = 0; i < 300 && !fits(); i++)
            Decide(Verdict(true) == 1);
        Assert.True(fits());
    }
}
