/*
 * Runs a one-time Ink dialogue for the secretary, starting at a knot passed in by StoryNPCManager,
 * then hands control to EventManager.ShowRandomEvent. PlayForKnot slides the secretary in and
 * shows the first line. Mouse clicks in Update either finish a line still being typed or advance
 * to the next one. When the story cannot continue, EndSecretary hides the panel, slides the
 * secretary out and requests the random event. _used blocks a second scene until
 * ResetForNextStoryNPC clears it.
 */
using UnityEngine;
using TMPro;
using Ink.Runtime;

public class SecretaryManager : MonoBehaviour
{
    [Header("References")]
    public EventManager eventManager;
    public TextAsset inkAsset;

    [Header("Secretary NPC")]
    public NPCSlideAnimator secretaryAnimator;

    [Header("UI — диалог")]
    public GameObject dialogPanel;
    public TMP_Text dialogText;

    [Header("Effects")]
    [SerializeField] private TypewriterEffect typewriterEffect;

    private Story _story;
    private bool _active;
    private bool _waitingForClick;
    private bool _used;

    private bool _isTyping;
    private Coroutine _waitCoroutine;
    private string _currentLineText = "";

    void Awake()
    {
        if (inkAsset != null)
            _story = new Story(inkAsset.text);

        if (typewriterEffect == null && dialogText != null)
        {
            // Falls back to a TypewriterEffect on the same GameObject as dialogText.
            typewriterEffect = dialogText.GetComponent<TypewriterEffect>();
        }
    }

    void Start()
    {
        // Панель по умолчанию выключена
        if (dialogPanel != null) dialogPanel.SetActive(false);
    }

    void Update()
    {
        if (!_active) return;

        if (Input.GetMouseButtonDown(0))
        {
            // The first click while typing stops both the typewriter and the wait timer and shows
            // the whole line; only the next click advances.
            if (_isTyping)
            {
                if (_waitCoroutine != null) StopCoroutine(_waitCoroutine);
                if (typewriterEffect != null) typewriterEffect.StopTyping();

                if (dialogText != null) 
                {
                    dialogText.text = _currentLineText;
                }
                
                _isTyping = false;
                _waitingForClick = true;
                return;
            }
            else if (_waitingForClick)
            {
                ShowNextLine();
            }
        }
    }

    // Сбросить флаг ещё раз — чтобы секретарша могла снова выйти
    // после следующего сюжетного NPC.
    public void ResetForNextStoryNPC()
    {
        _used = false;
    }

    /// Вызывается из StoryNPCManager — запускает сцену секретарши
    /// начиная с указанного Ink-узла.
    public void PlayForKnot(string knot)
    {
        // Both early exits still call ShowRandomEvent, so the event flow continues when the scene
        // is skipped.
        if (_used)
        {
            Debug.Log("[SecretaryManager] Секретарша уже была показана, пропускаем.");
            if (eventManager != null) eventManager.ShowRandomEvent();
            return;
        }

        if (_story == null || string.IsNullOrEmpty(knot))
        {
            Debug.LogWarning("[SecretaryManager] Ошибка инициализации Ink или Knot пустой.");
            if (eventManager != null) eventManager.ShowRandomEvent();
            return;
        }

        _used = true;
        _active = true;
        _story.ChoosePathString(knot);

        if (dialogPanel != null) dialogPanel.SetActive(true);

        if (secretaryAnimator != null)
            secretaryAnimator.SlideIn(() => ShowNextLine());
        else
            ShowNextLine();
    }

    // ─── Ink ────────────────────────────────────────────────────────────────

    private void ShowNextLine()
    {
        if (_story == null) return;
        // Clicks are ignored until the new line is in place. Without a typewriter the line is
        // shown at once and clicking is re-enabled immediately.
        _waitingForClick = false;

        if (_story.canContinue)
        {
            _currentLineText = _story.Continue().Trim();
            if (typewriterEffect != null)
            {
                _isTyping = true;
                typewriterEffect.StartTyping(_currentLineText);
                
                if (_waitCoroutine != null) StopCoroutine(_waitCoroutine);
                _waitCoroutine = StartCoroutine(WaitForTextDynamic(_currentLineText));
            }
            else
            {
                if (dialogText != null) dialogText.text = _currentLineText;
                _waitingForClick = true;
            }
        }
        else
        {
            EndSecretary();
        }
    }

    private System.Collections.IEnumerator WaitForTextDynamic(string text)
    {
        // Typing time is estimated at a fixed 0.05 s per character, not read from the typewriter.
        // A 40-character line waits 2 s before clicks advance instead of completing it.
        float waitTime = text.Length * 0.05f; 
        yield return new WaitForSeconds(waitTime);
        
        _isTyping = false;
        _waitingForClick = true;
    }

    // ─── Завершение: секретарша уходит, запускаем случайное событие ──────────

    private void EndSecretary()
    {
        _active          = false;
        _waitingForClick = false;
        _isTyping = false;

        // Stopped so that a pending timer cannot set _waitingForClick after the scene has ended.
        if (_waitCoroutine != null) StopCoroutine(_waitCoroutine);

        if (dialogPanel != null) dialogPanel.SetActive(false);
        if (dialogText  != null) dialogText.text = "";

        if (secretaryAnimator != null)
            secretaryAnimator.SlideOut(() =>
            {
                if (eventManager != null) 
                    eventManager.ShowRandomEvent();
            });
        else
        {
            if (eventManager != null) eventManager.ShowRandomEvent();
        }
    }
}
