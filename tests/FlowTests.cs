/*
 * Plays whole rounds of the game through the Play helpers and checks what follows from mistakes,
 * day ends, story characters and the secretary. Wrong and ClientsBeforeStory move the run along:
 * they serve clients rightly, press a decision and click through any panel, while Press checks the
 * score each time. Echo reads the mistake sound's mixer and Quota reads the story countdown from
 * the console log, which Start makes fresh for each test.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Play;

public class FlowTests
{
    /// <summary>
    /// The bool from GetFloat is ignored, so a parameter that isn't exposed reads as 0.
    /// </summary>
    private static float Echo(string parameter)
    {
        Get<MistakeAudioEffect>("MistakeAudio").audioMixer.GetFloat(parameter, out float value);
        return value;
    }

    // A wrong decision; the day panel, if it comes, is closed.
    private static void Wrong(bool approve)
    {
        // Until serves clients rightly until this decision's verdict is -1, so the press below is
        // sure to be a mistake.
        Until(() => Verdict(approve) == -1);
        Press(approve);
        if (Shown("DayPanel")) Do("click");
    }

    [Fact]
    public void MistakesBringTheWarningAtThreeAndGameOverAtSix()
    {
        StartGame();
        for (int i = 1; i <= 3; i++)
        {
            Wrong(false);
            // Integer division expects 0, 0, then 1: only the third wrong decline raises the
            // count.
            Assert.Equal(i / 3, Warnings.GetMistakeCount());
            NextClient();
        }
        // A wrong approval then takes the count from 1 straight to 2, still with no warning.
        Wrong(true);
        Assert.Equal(2, Warnings.GetMistakeCount());
        Assert.False(Shown("WarningNPC"));
        NextClient();

        Wrong(true);
        // 599 is 1 + 3 × 1196/6, three per-point steps of the size checked in
        // EachPointMovesTheEchoOverLerpDuration.
        Assert.Equal(599f, Echo("EchoDelay"), 0.01f);
        Assert.True(Shown("WarningNPC"));
        Assert.False(Shown("EventPanel"));
        foreach (string line in Warnings.warningLines)
        {
            Assert.Equal(line, Text("WarningText"));
            Do("click");
        }
        Assert.False(Shown("WarningNPC"));
        Assert.True(NextClient());

        for (int points = 4; points <= 6; points++) Wrong(true);
        int[] stats = GameTests.Stats();
        // Eight wrong decisions in all, three declines and five approvals, each counted once under
        // some type.
        Assert.Equal(8, stats[0] + stats[1] + stats[2]);
        // The client whose mistake ends the game is counted as served only after the panel shows.
        Assert.Equal($"Clients served: {Served - 1}\nWrongAgeLoan: {stats[0]}\nBadCreditHistory: {stats[1]}\nUnderageAccount: {stats[2]}",
                     Text("Stats"));
        Do("wait 5");
        Assert.False(Shown("EventPanel"));
        Do("press Quit");
        Assert.True(UnityEngine.Engine.quitRequested);

        // Restart starts over in place: mistakes and stats drop to zero and a client comes again.
        Do("press Restart");
        Assert.False(Shown("GameOver"));
        Assert.Equal(0, Warnings.GetMistakeCount());
        Assert.Equal(new[] { 0, 0, 0 }, GameTests.Stats());
        Assert.True(NextClient());
    }

    [Fact]
    public void EachPointMovesTheEchoOverLerpDuration()
    {
        StartGame();
        Until(() => Verdict(true) == -1);
        // Stopping 0.5 s after the press catches the delay mid-way; 1.1 s more lets it settle.
        Press(true, "0.5");
        Assert.InRange(Echo("EchoDelay"), 2f, 199f);
        Do("wait 1.1");
        // One point gives 1 + 1196/6 ≈ 200.33 for the delay, and a sixth of 0.197 and of 1 for
        // decay and wet mix.
        Assert.Equal(1f + 1196f / 6f, Echo("EchoDelay"), 0.01f);
        Assert.Equal(0.197f / 6f, Echo("EchoDecay"), 0.001f);
        Assert.Equal(1f / 6f, Echo("EchoWetmix"), 0.001f);
    }

    [Fact]
    public void ADayEndsAfterFourToSixClientsAndItsPanelWaitsBeforeAClick()
    {
        StartGame();
        int served = 1;
        for (; served <= 6; served++)
        {
            Press(Verdict(true) == 1, "1.7");
            if (Shown("DayPanel")) break;
            Do("wait 3");
            NextClient();
        }
        Assert.InRange(served, 4, 6);
        Assert.Equal("DAY 2", Text("DayText"));
        // A click 0.1 s after the panel opens is ignored; a click a second later closes it.
        Do("click 0.1");
        Assert.True(Shown("DayPanel"));
        Do("wait 1");
        Do("click");
        Assert.False(Shown("DayPanel"));
        Assert.True(NextClient());
    }

    // Serves regular clients until a story character comes; returns how many came before it.
    private static int ClientsBeforeStory(string npc)
    {
        int clients = 1;
        // After 11 clients the loop ends with 12, which tells callers no story character came.
        for (; clients <= 11; clients++)
        {
            Press(Verdict(true) == 1);
            if (Shown("DayPanel")) Do("click");
            if (Shown(npc)) return clients;
            Assert.True(Shown("EventPanel"));
        }
        return clients;
    }

    /// <summary>
    /// Takes the number from the last matching log line, the countdown printed most recently;
    /// throws if none matches.
    /// </summary>
    private static int Quota() => int.Parse(Regex.Matches(Log.ToString(), @"через (\d+)")[^1].Groups[1].Value);

    [Fact]
    public void StoryCharactersComeInTurnAfterTheirQuotaPlayTheirChoiceAndLeave()
    {
        StartGame();
        foreach (var (npc, choice, branch) in new[]
        {
            ("Grandma", "Send her to the machine", "She looks at the machine for a long time and leaves."),
            ("Student", "Explain the fees", "He writes everything down on his hand."),
        })
        {
            int quota = Quota();
            // The quota's own call brings the story character, so one client fewer comes first.
            Assert.Equal(quota - 1, ClientsBeforeStory(npc));
            Assert.False(Shown("EventPanel"));
            Do("click");
            // Clicking again keeps two choices, so a click doesn't add more choice buttons.
            Assert.Equal(2, Find("Choices").transform.Cast<UnityEngine.Transform>().Count());
            Do("click");
            Assert.Equal(2, Find("Choices").transform.Cast<UnityEngine.Transform>().Count());
            Do("press " + choice);
            Assert.Equal(branch, Text("StoryText"));
            Do("click");
            Do("click");
            Assert.False(Shown(npc));
            Assert.False(Shown("Secretary"));
            Assert.True(Shown("EventPanel"));
        }
        // 12 means neither story character comes again within 11 further clients.
        Assert.Equal(12, ClientsBeforeStory("Grandma"));
    }

    [Fact]
    public void AStoryCharacterWithNoKnotIsSkippedAndTheClientsGoOn()
    {
        StartGame();
        int quota = Quota();
        // With Grandma's knot emptied before her turn, she must not appear after quota - 1
        // clients, and the Student's countdown follows.
        Get<StoryNPCManager>("StoryNPCManager").storyNPCs[0].inkKnot = "";
        for (int i = 1; i < quota; i++) Decide(Verdict(true) == 1);
        Assert.False(Shown("Grandma"));
        Assert.Equal(Quota() - 1, ClientsBeforeStory("Student"));
    }

    [Fact]
    public void ATaggedLineSendsTheSecretaryOnceAfterTheStoryCharacter()
    {
        StartGame();
        ClientsBeforeStory("Grandma");
        Do("click");
        Do("press Count the coins with her");
        Do("click");
        Do("click");
        for (int i = 0; i < 100 && !(Shown("Secretary") && Text("SecretaryText").Length > 0); i++) Do("click 0.1");
        string typed = Text("SecretaryText");
        // Partial text shows the line is typed out over time; the 0.05 s click then shows it
        // whole.
        Assert.True(typed.Length > 0 && typed.Length < "The secretary stops by your desk.".Length);
        Do("click 0.05");
        Assert.Equal("The secretary stops by your desk.", Text("SecretaryText"));
        Do("click");
        Assert.Equal("\"I saw you with the lady and her coins. That was kind.\"", Text("SecretaryText"));
        Do("click");
        Do("click");
        Assert.False(Shown("Secretary"));
        Assert.True(Shown("EventPanel"));

        // The knot that already played brings no secretary a second time.
        Get<SecretaryManager>("SecretaryManager").PlayForKnot("secretary_grandma");
        Do("wait 0.1");
        Assert.False(Shown("Secretary"));
    }
}
