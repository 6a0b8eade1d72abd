/*
 * Builds the three scenes in code while the engine is loading: each builder creates objects, adds
 * components and fills their fields, wiring managers to one another and buttons to methods. The
 * engine wakes the scene only after the builder returns, so every reference is set before any
 * Awake runs. Helpers make named objects, labels, labelled buttons, hidden sliding characters and
 * typewriter effects, and Set writes private fields by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The scenes, built in code as a scene file would hold them: every object, component and field
/// that the editor would set, private [SerializeField] ones included.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Registering again replaces a builder, so Start may run this each time.
        Engine.RegisterScene("Menu", Menu);
        Engine.RegisterScene("Game", Game);
        Engine.RegisterScene("Generator", Generator);
    }

    private static void Menu()
    {
        var background = Obj("Background").AddComponent<SpriteRenderer>();
        background.sprite = new Sprite { name = "menu_background" };
        var fade = Obj("Fade").AddComponent<CanvasGroup>();
        // The fade starts transparent; Screen shows it as alpha 0.00 until it changes.
        fade.alpha = 0f;

        // With no label given, the label child reads Play, which press matches too.
        Button play = Btn("Play", null);
        var playUI = play.gameObject.AddComponent<UIController>();
        // Set finds fields declared on the script's own type or public inherited ones; a name it
        // cannot find makes it throw NullReferenceException while the scene is built.
        Set(playUI, "targetButton", play);
        Set(playUI, "sceneBackgroundRenderer", background);
        Set(playUI, "hoverSprite", new Sprite { name = "menu_background_hover" });
        Set(playUI, "fadeCanvasGroup", fade);
        Set(playUI, "sceneToLoadName", "Game");
        play.onClick.AddListener(playUI.LoadSceneWithFade);

        // Exit sets only targetButton; its other fields keep their defaults.
        Button exit = Btn("Exit", null);
        var exitUI = exit.gameObject.AddComponent<UIController>();
        Set(exitUI, "targetButton", exit);
        exit.onClick.AddListener(exitUI.ExitGame);

        // Each scene adds its own QuitOnEscape, since loading a scene clears every root.
        Obj("QuitOnEscape").AddComponent<QuitGameOnKeypress>();
    }

    private static void Game()
    {
        // Read from beside the build; a missing file throws and the scene does not load. The three
        // managers below share this one asset.
        TextAsset story = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Ink", "story.ink")));

        // Клиент и его карточка (slot1: видна, пока клиент у стойки)
        GameObject card = Obj("ClientCard", null, false);
        // Card and client start inactive, so they are neither shown nor woken until activated.
        GameObject clientModel = Obj("Client", null, false);
        // The generator itself sits on an active root of its own.
        CharacterGenerator generator = Client(Obj("CharacterGenerator"), card, clientModel);
        var client = clientModel.AddComponent<NPCSlideAnimator>();
        client.slot1 = card;

        var events = Obj("EventManager").AddComponent<EventManager>();
        GameObject eventPanel = Obj("EventPanel", null, false);
        events.characterGenerator = generator;
        events.regularNPCAnimator = client;
        events.eventPanel = eventPanel;
        events.eventText = Text("EventText", eventPanel);
        events.historyText = Text("HistoryText", eventPanel);
        // Approve and Decline live in the inactive event panel, so press cannot find them until
        // the panel is shown.
        events.approveButton = Btn("Approve", eventPanel);
        events.declineButton = Btn("Decline", eventPanel);
        events.scoreText = Text("Score", null, "Score: 0");

        var audio = Obj("MistakeAudio").AddComponent<MistakeAudioEffect>();
        // The mixer starts from the values that the freshly added effect holds in its start
        // fields.
        audio.audioMixer = new AudioMixer(("EchoDelay", audio.startDelay), ("EchoDecay", audio.startDecay), ("EchoWetmix", audio.startWetmix));

        var warnings = Obj("WarningSystem").AddComponent<WarningSystem>();
        warnings.eventManager = events;
        warnings.mistakeAudio = audio;
        // Characters from Npc start inactive, so they stay hidden until activated.
        warnings.warningNPCAnimator = Npc("WarningNPC", "boss");
        // The warning dialog and game-over panels are created active, unlike the event panel.
        warnings.dialogPanel = Obj("WarningDialog");
        warnings.dialogText = Text("WarningText", warnings.dialogPanel);
        warnings.gameOverPanel = Obj("GameOver");
        // statsText is private, hence Set; the stats label is a child of the game-over panel.
        Set(warnings.gameOverPanel.AddComponent<GameOverPanel>(), "statsText", Text("Stats", warnings.gameOverPanel));
        Button quit = Btn("Quit", warnings.gameOverPanel);
        quit.onClick.AddListener(quit.gameObject.AddComponent<ExitGame>().Quit);
        Button restart = Btn("Restart", warnings.gameOverPanel);
        // Listeners run in the order added, so warnings are reset before a new event is shown.
        restart.onClick.AddListener(warnings.ResetAll);
        restart.onClick.AddListener(events.ShowRandomEvent);
        // Back-references are set once both objects exist.
        events.warningSystem = warnings;

        var days = Obj("DayManager").AddComponent<DayManager>();
        days.eventManager = events;
        days.dayPanel = Obj("DayPanel");
        days.dayText = Text("DayText", days.dayPanel);
        events.dayManager = days;

        var secretary = Obj("SecretaryManager").AddComponent<SecretaryManager>();
        secretary.eventManager = events;
        secretary.inkAsset = story;
        secretary.secretaryAnimator = Npc("Secretary", "secretary");
        secretary.dialogPanel = Obj("SecretaryDialog");
        secretary.dialogText = Text("SecretaryText", secretary.dialogPanel);
        Typewriter((TextMeshProUGUI)secretary.dialogText);

        var storyNPCs = Obj("StoryNPCManager").AddComponent<StoryNPCManager>();
        storyNPCs.eventManager = events;
        storyNPCs.secretaryManager = secretary;
        storyNPCs.inkAsset = story;
        storyNPCs.regularNPCAnimator = client;
        storyNPCs.storyNPCs = new[]
        {
            new StoryNPCManager.StoryNPC { inkKnot = "grandma_event", npcAnimator = Npc("Grandma", "grandma") },
            new StoryNPCManager.StoryNPC { inkKnot = "student_event", npcAnimator = Npc("Student", "student") },
        };
        storyNPCs.dialogPanel = Obj("StoryDialog");
        storyNPCs.dialogText = Text("StoryText", storyNPCs.dialogPanel);
        storyNPCs.typewriter = Typewriter((TextMeshProUGUI)storyNPCs.dialogText);
        storyNPCs.choicesContainer = Obj("Choices", storyNPCs.dialogPanel).transform;
        // The choice template gets an empty label rather than its name. MakePrefab then takes it
        // off the roots before the scene wakes, so it is never listed, woken or updated itself.
        storyNPCs.choiceButtonPrefab = Btn("ChoiceButton", null, "").gameObject;
        Engine.MakePrefab(storyNPCs.choiceButtonPrefab);
        events.storyNPCManager = storyNPCs;
        warnings.storyNPCManager = storyNPCs;

        var cutscene = Obj("CutsceneManager").AddComponent<CutsceneManager>();
        cutscene.eventManager = events;
        cutscene.inkAsset = story;
        cutscene.cutscenePanel = Obj("Cutscene");
        cutscene.cutsceneImage = Obj("CutsceneImage", cutscene.cutscenePanel).AddComponent<Image>();
        cutscene.cutsceneText = Text("CutsceneText", cutscene.cutscenePanel);
        cutscene.typewriter = Typewriter((TextMeshProUGUI)cutscene.cutsceneText);
        cutscene.fadeImage = Obj("FadeToBlack").AddComponent<Image>();
        // The fade image is an opaque black root; while it keeps that colour, Screen lists it as
        // colour RGBA(0.000, 0.000, 0.000, 1.000).
        cutscene.fadeImage.color = Color.black;

        GameObject computer = Obj("Computer");
        computer.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "computer" };
        // uiPanel takes the text's GameObject, and that panel is created active with the rates
        // text.
        Set(computer.AddComponent<ObjectCliccer>(), "uiPanel", Text("ComputerScreen", null, "Rates today: savings 2%, credit 11%").gameObject);

        Obj("QuitOnEscape").AddComponent<QuitGameOnKeypress>();
    }

    private static void Generator()
    {
        // Here card and character are plain active roots, and the generator also gets a Generate
        // button.
        Client(Obj("CharacterGenerator"), Obj("Card"), Obj("Character")).generateButton = Btn("Generate", null);
        Obj("QuitOnEscape").AddComponent<QuitGameOnKeypress>();
    }

    // A CharacterGenerator with its texts on the card and its sprite layers on the character.
    private static CharacterGenerator Client(GameObject host, GameObject card, GameObject character)
    {
        var generator = host.AddComponent<CharacterGenerator>();
        generator.nameText = Text("Name", card);
        generator.genderText = Text("Gender", card);
        generator.ageText = Text("Age", card);
        // Each layer shows in Screen as sprite none while its sprite is null.
        generator.bodyRenderer = Obj("Body", character).AddComponent<SpriteRenderer>();
        generator.headRenderer = Obj("Head", character).AddComponent<SpriteRenderer>();
        generator.hairRenderer = Obj("Hair", character).AddComponent<SpriteRenderer>();
        generator.eyesRenderer = Obj("Eyes", character).AddComponent<SpriteRenderer>();
        generator.mouthRenderer = Obj("Mouth", character).AddComponent<SpriteRenderer>();
        return generator;
    }

    private static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        // SetActive(false) while loading wakes nothing, and true on a new object changes nothing;
        // activating it later wakes it.
        go.SetActive(active);
        return go;
    }

    private static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        var t = Obj(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    // A button with its Image and a label child, as the editor makes one.
    private static Button Btn(string name, GameObject parent, string label = null)
    {
        GameObject go = Obj(name, parent);
        var button = go.AddComponent<Button>();
        button.image = go.AddComponent<Image>();
        // A null label falls back to the button's name, but an empty string is kept.
        Text("Label", go, label ?? name);
        return button;
    }

    // A story, warning or secretary character: a placeholder sprite that slides in and out.
    private static NPCSlideAnimator Npc(string name, string sprite)
    {
        GameObject go = Obj(name, null, false);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = sprite };
        return go.AddComponent<NPCSlideAnimator>();
    }

    private static TypewriterEffect Typewriter(TextMeshProUGUI text)
    {
        var typewriter = text.gameObject.AddComponent<TypewriterEffect>();
        // textComponent is private, hence Set; the effect sits on the same object as its text.
        Set(typewriter, "textComponent", text);
        return typewriter;
    }

    // Sets a field as the engine's serializer does, private [SerializeField] ones included.
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
              .SetValue(target, value);
}
