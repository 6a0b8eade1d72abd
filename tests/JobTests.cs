/*
 * Drives the Menu, Generator and Game scenes through the Play helpers and checks what a player
 * sees of them. The menu tests cover hover colours, the fade before a scene load and quitting; the
 * generator tests check random clients against the name list files; the game tests cover the
 * intro, scoring and the credit and account rules. Where the screen shows nothing, reflection
 * reaches private state: the scene name field, the client's age and the mistake counts that Stats
 * also returns to FlowTests.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class MenuTests
{
    [Fact]
    public void HoverColoursTheButtonAndSwapsTheBackground()
    {
        Start("Menu");
        Do("hover Play");
        Assert.Equal(Color.cyan, Get<Button>("Play").image.color);
        Assert.Equal("menu_background_hover", Get<SpriteRenderer>("Background").sprite.name);
        Do("leave Play");
        Assert.Equal(Color.white, Get<Button>("Play").image.color);
        Assert.Equal("menu_background", Get<SpriteRenderer>("Background").sprite.name);
    }

    [Fact]
    public void PlayFadesThenLoadsTheGameOneSecondLater()
    {
        Start("Menu");
        // Running 0.25 s after Play leaves the fade partway, alpha between 0.1 and 0.9.
        Do("press Play 0.25");
        float alpha = Get<CanvasGroup>("Fade").alpha;
        Assert.InRange(alpha, 0.1f, 0.9f);
        // At 1.35 s the fade is full but the scene is still Menu; by 1.65 s the Game scene has
        // loaded.
        Do("wait 1.1");
        Assert.Equal(1f, Get<CanvasGroup>("Fade").alpha);
        Assert.Equal("Menu", Engine.sceneName);
        Do("wait 0.3");
        Assert.Equal("Game", Engine.sceneName);
    }

    [Fact]
    public void PlayWithNoSceneNameLogsAnErrorAndStays()
    {
        Start("Menu");
        // Empties the button's private scene name through reflection, so Play has nothing to load.
        typeof(UIController).GetField("sceneToLoadName", BindingFlags.Instance | BindingFlags.NonPublic)
                            .SetValue(Get<UIController>("Play"), "");
        Do("press Play");
        Assert.Contains("Error: Имя сцены не указано!", Log.ToString());
        Assert.Equal("Menu", Engine.sceneName);
    }

    [Fact]
    public void ExitAndEscapeQuit()
    {
        Start("Menu");
        Do("press Exit");
        Assert.True(Engine.quitRequested);
        // Escape quits from the Generator scene as Exit does from the menu.
        Start("Generator");
        Do("key Escape");
        Assert.True(Engine.quitRequested);
    }
}

public class GeneratorTests
{
    [Fact]
    public void GeneratesAClientOnStartAndOnTheButton()
    {
        Start("Generator");
        var generator = Get<CharacterGenerator>("CharacterGenerator");
        // The increment presses Generate after each check, so the client made on start and two
        // generated ones are checked.
        for (int i = 0; i < 3; i++, Do("press Generate"))
        {
            string list = generator.Gender == "Male" ? "male_names" : "female_names";
            // The first name must end some line of the list file, since a line may hold a list
            // number before the name.
            Assert.Contains(File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources", list + ".txt")), l => l.EndsWith(generator.FirstName));
            Assert.Equal($"Name:\n{generator.FirstName} {generator.LastName}", Text("Name"));
            Assert.Equal($"Gender: {generator.Gender}", Text("Gender"));
            Assert.Equal($"Age: {generator.Age}", Text("Age"));
            // Each new client's mouth is the blank sprite.
            Assert.Equal("mouth_blank", Get<SpriteRenderer>("Mouth").sprite.name);
        }
    }

    [Fact]
    public void ListNumbersAreStrippedButNotInitialsAndAgesRunFrom14To90()
    {
        Start("Generator");
        var generator = Get<CharacterGenerator>("CharacterGenerator");
        // Reads the first name, last name and age after each of 400 presses of Generate.
        var clients = Enumerable.Range(0, 400).Select(_ => { Do("press Generate"); return (generator.FirstName, generator.LastName, generator.Age); }).ToList();
        Assert.Contains(clients, c => c.FirstName == "Sophie");
        // A surname that starts with an initial keeps it, while a leading list number is stripped
        // from every name.
        Assert.Contains(clients, c => c.LastName == "A. Miller");
        Assert.DoesNotContain(clients, c => char.IsDigit(c.FirstName[0]) || char.IsDigit(c.LastName[0]));
        Assert.All(clients, c => Assert.InRange(c.Age, 14, 90));
    }
}

public class GameTests
{
    [Fact]
    public void IntroTypesLineByLineThenFadesIntoTheFirstClient()
    {
        Start("Game");
        Assert.Equal("Monday morning. The bank opens at nine.", Text("CutsceneText"));
        Assert.False(Shown("EventPanel"));
        // Three clicks move the cutscene from its first line to its last.
        for (int i = 0; i < 3; i++) Do("click");
        Assert.Equal("Mistakes are noticed. Too many, and you are out.", Text("CutsceneText"));
        // Half a second into the fade the overlay is partly opaque; a second later the client has
        // replaced the cutscene, and two seconds after that the overlay is clear and the event
        // panel is up.
        Do("click 0.5");
        Assert.InRange(Get<Image>("FadeToBlack").color.a, 0.3f, 0.7f);
        Do("wait 1");
        Assert.False(Shown("Cutscene"));
        Assert.True(Shown("Client"));
        Do("wait 2");
        Assert.Equal(0f, Get<Image>("FadeToBlack").color.a);
        Assert.True(Shown("EventPanel"));
    }

    [Fact]
    public void AClientSlidesInIsScoredAndTheNextComes()
    {
        StartGame();
        Assert.True(Shown("ClientCard"));
        // Skips neutral clients so the decision scores exactly 1.
        Until(() => Verdict(true) != 0);
        string first = Text("EventText");
        Do(Verdict(true) == 1 ? "press Approve 0.1" : "press Decline 0.1");
        Assert.Equal("Score: 1", Text("Score"));
        Assert.False(Shown("EventPanel"));
        Assert.True(NextClient());
        Assert.NotEqual(first, Text("EventText"));
    }

    [Fact]
    public void CreditApplicationsAreJudgedByAgeAndHistory()
    {
        StartGame();
        // A bad age with two ✗ approved, two ✗ approved, a clean history declined, one ✗ approved
        // (neutral); Decide checks the score each time.
        foreach (var (fits, approve, type) in new (System.Func<bool>, bool, WarningSystem.MistakeType?)[]
        {
            (() => Credit && (Age < 18 || Age > 70) && Crosses >= 2, true, WarningSystem.MistakeType.WrongAgeLoan),
            (() => Credit && Age >= 18 && Age <= 70 && Crosses >= 2, true, WarningSystem.MistakeType.BadCreditHistory),
            (() => Credit && Age >= 18 && Age <= 70 && Crosses == 0, false, WarningSystem.MistakeType.BadCreditHistory),
            (() => Credit && Age >= 18 && Age <= 70 && Crosses == 1, true, null),
        })
        {
            // Each case waits for a fitting client, then expects the total to rise by one only
            // when a type is given, and that type's own count to rise with it.
            Until(fits);
            int total = Stats().Sum(), typed = type is WarningSystem.MistakeType m ? Stats()[(int)m] : 0;
            Decide(approve);
            Assert.Equal(total + (type == null ? 0 : 1), Stats().Sum());
            if (type is WarningSystem.MistakeType k) Assert.Equal(typed + 1, Stats()[(int)k]);
        }
    }

    [Fact]
    public void AgeBoundsOfCreditAndAccount()
    {
        var client = new GameObject("Applicant").AddComponent<CharacterGenerator>();
        // Sets Age through reflection on a bare generator with no scene, so the rules can be
        // checked at exact ages.
        void age(int years) => typeof(CharacterGenerator).GetProperty("Age").SetValue(client, years);
        var credit = new CreditApplicationEvent();   // no history built yet: no ✗
        var account = new OpenAccountEvent();
        // 17 and 71 lie just outside the credit range, 18 and 70 just inside, all with no ✗.
        foreach (int years in new[] { 17, 71 })
        {
            age(years);
            Assert.True(credit.IsDeclineCorrect(client) && !credit.IsApproveCorrect(client));
        }
        foreach (int years in new[] { 18, 70 })
        {
            age(years);
            Assert.True(credit.IsApproveCorrect(client) && !credit.IsDeclineCorrect(client));
        }
        // Accounts have only a lower bound: 17 must be declined and 18 approved, and 18 isn't
        // neutral.
        age(17);
        Assert.True(account.IsDeclineCorrect(client) && !account.IsApproveCorrect(client));
        age(18);
        Assert.True(account.IsApproveCorrect(client) && !account.IsDeclineCorrect(client) && !account.IsNeutral(client));
        // The mistake type is UnderageAccount even for an approval at 18.
        Assert.Equal(WarningSystem.MistakeType.UnderageAccount, account.GetMistakeType(client, true));
    }

    [Fact]
    public void AccountsShowNoHistoryAndCountUnderageAccountMistakes()
    {
        StartGame();
        Until(() => !Credit);
        Assert.False(Shown("HistoryText"));
        // Age < 18 is the wrong decision either way, approving a minor or declining an adult, and
        // both count as one UnderageAccount mistake.
        Decide(Age < 18);
        Assert.Equal(new[] { 0, 0, 1 }, Stats());
    }

    /// The mistake counts by type, as the game-over panel lists them.
    internal static int[] Stats() =>
        ((System.Collections.Generic.Dictionary<WarningSystem.MistakeType, int>)typeof(WarningSystem)
            .GetField("_mistakeStats", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Warnings)).Values.ToArray();

    [Fact]
    public void OfficeObjectOpensItsPanelOnClick()
    {
        StartGame();
        Assert.False(Shown("ComputerScreen"));
        // A click on the Computer object opens its screen panel.
        Do("click Computer");
        Assert.True(Shown("ComputerScreen"));
    }
}
