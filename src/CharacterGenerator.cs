/*
 * Produces a random client. Awake reads three line-based name lists from Resources. Generate then
 * picks a gender, first name, surname and age, writes them to the optional TMP labels, and picks
 * one random sprite per appearance layer for its renderer. The picked values stay in public
 * read-only properties, which other components read after calling Generate. The generate button is
 * optional, and Start generates one client by itself only when no EventManager exists.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CharacterGenerator : MonoBehaviour
{
    [Header("TMP Output")]
    public TMP_Text nameText;
    public TMP_Text genderText;
    public TMP_Text ageText;

    [Header("Button (необязательно)")]
    public Button generateButton;

    [Header("Appearance — слои персонажа (назначьте в инспекторе)")]
    public SpriteRenderer bodyRenderer;
    public SpriteRenderer headRenderer;
    public SpriteRenderer hairRenderer;
    public SpriteRenderer eyesRenderer;
    public SpriteRenderer mouthRenderer;

    private const string MaleNamesPath = "male_names";
    private const string FemaleNamesPath = "female_names";
    private const string SurnamesPath = "surnames";

    /// <summary>
    /// Filled once in Awake. An empty array marks a list that failed to load and makes Generate
    /// refuse to run.
    /// </summary>
    private string[] _maleNames;
    private string[] _femaleNames;
    private string[] _surnames;

    private void Awake()
    {
        _maleNames = LoadLines(MaleNamesPath);
        _femaleNames = LoadLines(FemaleNamesPath);
        _surnames = LoadLines(SurnamesPath);
    }

    private void Start()
    {
        if (generateButton != null)
            generateButton.onClick.AddListener(Generate);

        // EventManager calls Generate itself before each regular event. So the automatic first
        // client is made only when no EventManager is on this object or anywhere in the scene.
        if (GetComponent<EventManager>() == null &&
            FindObjectOfType<EventManager>() == null)
            Generate();
    }

    private string[] LoadLines(string resourcePath)
    {
        TextAsset asset = Resources.Load<TextAsset>(resourcePath);
        if (asset == null)
        {
            Debug.LogError($"[CharacterGenerator] Файл не найден: {resourcePath}.txt");
            return new string[0];
        }

        // Splitting on all three line-ending styles and dropping empty entries gives one entry per
        // non-blank line, whatever platform the file was saved on.
        string[] raw = asset.text.Split(new[] { "\r\n", "\r", "\n" },
                                        System.StringSplitOptions.RemoveEmptyEntries);
        var result = new List<string>();

        foreach (string line in raw)
        {
            string nameOnly = line.Trim();
            if (string.IsNullOrEmpty(nameOnly)) continue;

            // Strips a short numeric list prefix. "12. Anna" has ". " at index 2 and "12" parses,
            // giving "Anna". "Dr. Who" fails the parse and stays whole, and a prefix of four or
            // more characters is never stripped.
            int dotIndex = nameOnly.IndexOf(". ");
            if (dotIndex > 0 && dotIndex <= 3)
            {
                if (int.TryParse(nameOnly.Substring(0, dotIndex), out _))
                    nameOnly = nameOnly.Substring(dotIndex + 2).Trim();
            }

            if (!string.IsNullOrEmpty(nameOnly))
                result.Add(nameOnly);
        }

        return result.ToArray();
    }

    public string FirstName { get; private set; }
    public string LastName { get; private set; }
    public string Gender { get; private set; }
    public int Age { get; private set; }

    public Sprite CurrentBody { get; private set; }
    public Sprite CurrentHead { get; private set; }
    public Sprite CurrentHair { get; private set; }
    public Sprite CurrentEyes { get; private set; }
    public Sprite CurrentMouth { get; private set; }

    private Sprite GetRandom(string folder)
    {
        // Loads every sprite in the folder on each call. The integer Random.Range upper bound is
        // exclusive, so any index from 0 to Length-1 can be picked.
        Sprite[] sprites = Resources.LoadAll<Sprite>(folder);
        if (sprites == null || sprites.Length == 0)
        {
            Debug.LogWarning($"[CharacterGenerator] Нет спрайтов в папке: {folder}");
            return null;
        }
        return sprites[Random.Range(0, sprites.Length)];
    }

    private void GenerateAppearance()
    {
        CurrentBody = GetRandom("Characters/Bodies");
        CurrentHead = GetRandom("Characters/Heads");
        CurrentHair = GetRandom("Characters/Hair");
        CurrentEyes = GetRandom("Characters/Eyes");
        CurrentMouth = GetRandom("Characters/Mouths");

        // A layer whose folder was empty gets a null sprite, which clears what that renderer
        // showed before.
        if (bodyRenderer != null) bodyRenderer.sprite = CurrentBody;
        if (headRenderer != null) headRenderer.sprite = CurrentHead;
        if (hairRenderer != null) hairRenderer.sprite = CurrentHair;
        if (eyesRenderer != null) eyesRenderer.sprite = CurrentEyes;
        if (mouthRenderer != null) mouthRenderer.sprite = CurrentMouth;
    }

    public void Generate()
    {
        // If any list is empty, nothing changes, and the properties keep the previous client's
        // values.
        if (_maleNames.Length == 0 || _femaleNames.Length == 0 || _surnames.Length == 0)
        {
            Debug.LogError("[CharacterGenerator] Один или несколько файлов с именами не загружены.");
            return;
        }

        bool isMale = Random.Range(0, 2) == 0;
        Gender = isMale ? "Male" : "Female";
        FirstName = isMale
            ? _maleNames[Random.Range(0, _maleNames.Length)]
            : _femaleNames[Random.Range(0, _femaleNames.Length)];
        LastName = _surnames[Random.Range(0, _surnames.Length)];
        // The exclusive upper bound gives ages 14 through 90.
        Age = Random.Range(14, 91);

        if (genderText != null) genderText.text = "Gender: " + Gender;
        if (nameText != null) nameText.text = "Name:\n" + FirstName + " " + LastName;
        if (ageText != null) ageText.text = $"Age: {Age}";

        GenerateAppearance();
        Debug.Log($"[CharacterGenerator] {Gender} | {FirstName} {LastName} | Age: {Age}");
    }
}
