/*
 * Plays an Ink story line by line at startup and then hands control to the gameplay loop. Awake
 * compiles the story and makes the fade overlay transparent. Start opens the panel through Play,
 * and each left click shows the next line. When the story runs out, a coroutine fades to black,
 * hides the cutscene, asks EventManager for the first event and fades back in. Without an Ink
 * asset, gameplay starts at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Ink.Runtime;

public class CutsceneManager : MonoBehaviour
{
    [Header("References")]
    public EventManager eventManager;
    public TextAsset inkAsset;

    [Tooltip("Компонент эффекта печатной машинки")]
    public TypewriterEffect typewriter;

    [Header("UI")]
    public GameObject cutscenePanel;
    public Image cutsceneImage;
    public TMP_Text cutsceneText;

    [Header("Fade")]
    [Tooltip("Чёрный Image поверх всего для фейда")]
    public Image fadeImage;
    public float fadeDuration = 1f;

    [Header("Настройки")]
    [Tooltip("Имя knot в Ink с которого начинается катсцена")]
    public string cutsceneKnot = "intro";

    private Story _story;
    private bool _active = false;
    private bool _waitingForClick = false;
    private bool _fading = false;

    // ─────────────────────────────────────────

    private void Awake()
    {
        if (inkAsset != null)
            _story = new Story(inkAsset.text);

        // Убираем fadeImage — он должен быть прозрачным при старте
        // Окно открыто с самого начала, fade только при переходе в игру
        if (fadeImage != null)
        {
            Color fc = fadeImage.color;
            fc.a = 0f;
            fadeImage.color = fc;
            // The overlay stays active but transparent and ignores raycasts, so it can fade later
            // without blocking clicks on the UI beneath.
            fadeImage.gameObject.SetActive(true);
            fadeImage.raycastTarget = false;
        }
    }

    private void Start()
    {
        if (cutscenePanel != null)
            cutscenePanel.SetActive(false);

        Play();
    }

    private void Update()
    {
        // Clicks are ignored while a fade runs, so the story cannot advance and the handoff cannot
        // repeat during the transition.
        if (_active && _waitingForClick && !_fading && Input.GetMouseButtonDown(0))
            ShowNextLine();
    }

    public void Play()
    {
        if (_story == null)
        {
            Debug.LogWarning("[CutsceneManager] Ink Asset не назначен — пропускаем катсцену.");
            StartGameplay();
            return;
        }

        // ChoosePathString jumps to the named knot. An empty name leaves the story where it
        // begins.
        if (!string.IsNullOrEmpty(cutsceneKnot))
            _story.ChoosePathString(cutsceneKnot);

        if (cutscenePanel != null)
            cutscenePanel.SetActive(true);

        _active = true;
        ShowNextLine();
    }

    private void ShowNextLine()
    {
        if (_story == null) return;

        _waitingForClick = false;

        if (_story.canContinue)
        {
            string line = _story.Continue().Trim();

            if (typewriter != null)
                typewriter.StartTyping(line);
            else if (cutsceneText != null)
                cutsceneText.text = line;

            _waitingForClick = true;
        }
        else
        {
            // Running out of content is the only way out of the cutscene. _waitingForClick stays
            // false here, so clicks do nothing until the fade finishes.
            StartCoroutine(FadeToGameplay());
        }
    }

    private IEnumerator FadeToGameplay()
    {
        _fading = true;
        _waitingForClick = false;

        if (fadeImage != null)
        {
            // Blocking raycasts while the screen darkens keeps the buttons underneath from being
            // pressed mid-transition.
            fadeImage.raycastTarget = true;
            float t = 0f;
            Color c = fadeImage.color;
            while (t < fadeDuration)
            {
                t += Time.deltaTime;
                // Alpha follows elapsed time. With fadeDuration 1 and 0.25 s frames it reads 0.25,
                // 0.5, 0.75, 1, and the assignment after the loop pins it to exactly 1.
                c.a = Mathf.Clamp01(t / fadeDuration);
                fadeImage.color = c;
                yield return null;
            }
            c.a = 1f;
            fadeImage.color = c;
        }

        // The first event is shown while the screen is fully black, so the panel swap is hidden.
        StartGameplay();

        if (fadeImage != null)
        {
            float t = 0f;
            Color c = fadeImage.color;
            while (t < fadeDuration)
            {
                t += Time.deltaTime;
                c.a = Mathf.Clamp01(1f - t / fadeDuration);
                fadeImage.color = c;
                yield return null;
            }
            c.a = 0f;
            fadeImage.color = c;
            fadeImage.raycastTarget = false;
        }

        _fading = false;
    }

    private void StartGameplay()
    {
        _active = false;

        if (cutsceneText != null)
            cutsceneText.text = "";

        if (cutscenePanel != null)
            cutscenePanel.SetActive(false);

        if (eventManager != null)
            eventManager.ShowRandomEvent();
    }
}
