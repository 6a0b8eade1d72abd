/*
 * Interleaves scripted story NPCs with regular events. EventManager calls TryTriggerStoryNPC after
 * each regular event; once a random count between minInterval and maxInterval is reached, the next
 * entry of storyNPCs, in array order, slides in and plays its Ink knot. Lines advance on mouse
 * click, or through spawned buttons when Ink offers choices. A "secretary:" tag stores a knot.
 * When the story ends, the NPC slides out, the regular NPC returns, and either SecretaryManager
 * plays that knot or ShowRandomEvent is called directly. A true return means this manager, not the
 * caller, requests the next event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ink.Runtime;
using TMPro;

public class StoryNPCManager : MonoBehaviour
{
    [Header("References")]
    public EventManager eventManager;
    public SecretaryManager secretaryManager;
    public TextAsset inkAsset;
    [Tooltip("Компонент эффекта печатной машинки")]
    public TypewriterEffect typewriter;

    [Header("Story NPCs")]
    public StoryNPC[] storyNPCs;

    [Header("UI — диалог")]
    public GameObject dialogPanel;
    public TMP_Text dialogText;

    [Header("UI — кнопки выбора")]
    [Tooltip("Контейнер для кнопок выборов (вертикальный Layout Group)")]
    public Transform choicesContainer;
    [Tooltip("Префаб кнопки выбора (Button + TMP_Text внутри)")]
    public GameObject choiceButtonPrefab;

    [Header("Обычный NPC")]
    [Tooltip("NPCSlideAnimator обычного NPC — скрываем пока идёт сюжетная сцена")]
    public NPCSlideAnimator regularNPCAnimator;
    [HideInInspector] public GameObject regularNPCRoot;

    [Header("Настройки")]
    public int minInterval = 5;
    public int maxInterval = 10;

    private Story _story;
    private int   _regularNPCCount;
    private int   _nextTriggerAt;
    private int   _storyNPCIndex;
    private bool  _storyActive;
    private bool  _waitingForClick;
    /// <summary>
    /// If several lines carry the tag, the last one read wins.
    /// </summary>
    private string _pendingSecretaryKnot;  // knot секретарши из тега secretary:

    private readonly List<GameObject> _spawnedButtons = new List<GameObject>();

    // ─── Unity ──────────────────────────────────────────────────────────────

    void Awake()
    {
        if (inkAsset != null)
            _story = new Story(inkAsset.text);

        if (regularNPCAnimator != null)
            regularNPCRoot = regularNPCAnimator.gameObject;

        PickNextTrigger();
    }

    void Start()
    {
        if (dialogPanel != null) dialogPanel.SetActive(false);
    }

    void Update()
    {
        // В режиме диалога ждём клик для перехода к следующей строке,
        // но только когда нет активных кнопок выбора
        if (_storyActive && _waitingForClick && Input.GetMouseButtonDown(0))
        {
            ShowNextLine();
        }
    }

    /// Вызывается из EventManager после каждого обычного события.
    /// Возвращает true если запущен сюжетный NPC (вместо обычного).
    public bool TryTriggerStoryNPC()
    {
        // Once every story NPC has been shown, calls return false and the count stops growing.
        if (_storyNPCIndex >= storyNPCs.Length) return false;
        if (_storyActive) return false;

        // Counts only while no story scene is active. With _nextTriggerAt 7, six calls return
        // false and the seventh starts the scene.
        _regularNPCCount++;
        if (_regularNPCCount < _nextTriggerAt) return false;

        // Сбрасываем флаг секретарши — после сюжетного NPC она может снова выйти
        if (secretaryManager != null)
            secretaryManager.ResetForNextStoryNPC();

        ShowStoryNPC(storyNPCs[_storyNPCIndex]);
        return true;
    }

    // ─── Запуск сюжетного NPC ────────────────────────────────────────────────

    private void ShowStoryNPC(StoryNPC npc)
    {
        _storyActive      = true;
        _waitingForClick  = false;
        _pendingSecretaryKnot = null;

        // Every story NPC is hidden as well; the chosen one is reactivated by its own SlideIn.
        if (regularNPCAnimator != null)
            regularNPCAnimator.gameObject.SetActive(false);

        foreach (var other in storyNPCs)
            if (other.npcAnimator != null)
                other.npcAnimator.gameObject.SetActive(false);

        if (dialogPanel != null) dialogPanel.SetActive(true);

        if (_story != null && !string.IsNullOrEmpty(npc.inkKnot))
            _story.ChoosePathString(npc.inkKnot);
        else
        {
            Debug.LogWarning($"[StoryNPCManager] Story или knot не задан: {npc.inkKnot}");
            // EndStoryNPC still advances the index, so an entry without a knot is skipped rather
            // than retried.
            EndStoryNPC();
            return;
        }

        if (npc.npcAnimator != null)
            npc.npcAnimator.SlideIn(() => ShowNextLine());
        else
            ShowNextLine();
    }

    // ─── Выполнение Ink ──────────────────────────────────────────────────────

    private void ShowNextLine()
    {
        if (_story == null) return;
        _waitingForClick = false;

        // Buttons from the previous choice point are removed before the next line is read.
        ClearChoiceButtons();

        if (_story.canContinue)
        {
            string line = _story.Continue().Trim();

            // Обрабатываем тег secretary:knotName
            foreach (string tag in _story.currentTags)
            {
                if (tag.StartsWith("secretary:"))
                    _pendingSecretaryKnot = tag.Substring("secretary:".Length).Trim();
            }

            // Запускаем печатную машинку
            if (typewriter != null)
            {
                // A click while typing moves straight to the next line, because StartTyping
                // cancels the earlier reveal.
                typewriter.StartTyping(line);
            }
            else if (dialogText != null)
            {
                dialogText.text = line; // Выводим мгновенно
            }

            // When choices are present no click wait is set; the story resumes only through
            // OnChoiceSelected.
            if (_story.currentChoices.Count > 0)
            {
                SpawnChoiceButtons();
            }
            else
            {
                _waitingForClick = true;
            }
        }
        else
        {
            EndStoryNPC();
        }
    }

    // ─── Динамические кнопки выбора ─────────────────────────────────────────

    private void SpawnChoiceButtons()
    {
        if (choiceButtonPrefab == null || choicesContainer == null)
        {
            Debug.LogWarning("[StoryNPCManager] Не назначен prefab или контейнер для кнопок выбора.");
            return;
        }

        for (int i = 0; i < _story.currentChoices.Count; i++)
        {
            Choice       choice      = _story.currentChoices[i];
            GameObject   btnObj      = Instantiate(choiceButtonPrefab, choicesContainer);
            _spawnedButtons.Add(btnObj);

            TMP_Text label = btnObj.GetComponentInChildren<TMP_Text>();
            if (label != null)
                label.text = choice.text;

            // Copied on each iteration because a for loop shares one variable, and lambdas
            // capturing i would all see its final value.
            int choiceIndex = i;
            Button btn = btnObj.GetComponent<Button>();
            if (btn != null)
                btn.onClick.AddListener(() => OnChoiceSelected(choiceIndex));
        }
    }

    private void OnChoiceSelected(int index)
    {
        // ShowNextLine then continues the story along the chosen branch.
        _story.ChooseChoiceIndex(index);
        ClearChoiceButtons();
        ShowNextLine();
    }

    private void ClearChoiceButtons()
    {
        foreach (var btn in _spawnedButtons)
            if (btn != null) Destroy(btn);

        _spawnedButtons.Clear();
    }

    // ─── Завершение сюжетного NPC ────────────────────────────────────────────

    private void EndStoryNPC()
    {
        _storyActive     = false;
        _waitingForClick = false;
        ClearChoiceButtons();

        if (dialogText  != null) dialogText.text = "";
        if (dialogPanel != null) dialogPanel.SetActive(false);

        StoryNPC current      = storyNPCs[_storyNPCIndex];
        // Captured in a local so the slide-out callback keeps the knot after the field is cleared.
        string   secretaryKnot = _pendingSecretaryKnot;
        _pendingSecretaryKnot  = null;

        // The index and counter advance before the handoff, which may show the next event at once.
        _storyNPCIndex++;
        _regularNPCCount = 0;
        PickNextTrigger();

        // An object hidden by ShowStoryNPC cannot start the slide-out coroutine.
        if (current.npcAnimator != null && current.npcAnimator.gameObject.activeInHierarchy)
            current.npcAnimator.SlideOut(() => HandOffToSecretary(secretaryKnot));
        else
            HandOffToSecretary(secretaryKnot);
    }

    // ─── Передача управления секретарше после сюжетного NPC ──────────────────

    private void HandOffToSecretary(string secretaryKnot)
    {
        // Возвращаем обычного NPC в сцену
        if (regularNPCAnimator != null)
            regularNPCAnimator.gameObject.SetActive(true);

        if (secretaryManager != null && !string.IsNullOrEmpty(secretaryKnot))
        {
            // Запускаем сцену секретарши — после неё она покажет случайное событие
            secretaryManager.PlayForKnot(secretaryKnot);
        }
        else
        {
            // Сцены секретарши нет — сразу показываем обычное событие
            if (eventManager != null)
                eventManager.ShowRandomEvent();
        }
    }

    // ─── Utility ─────────────────────────────────────────────────────────────

    private void PickNextTrigger()
    {
        // Integer Random.Range excludes its upper bound, hence the +1. With 5 and 10, the trigger
        // falls after 5 to 10 regular events.
        _nextTriggerAt = UnityEngine.Random.Range(minInterval, maxInterval + 1);
        Debug.Log($"[StoryNPCManager] Следующий сюжетный NPC через {_nextTriggerAt} обычных.");
    }

    // ─── Вложенный класс ─────────────────────────────────────────────────────

    [System.Serializable]
    public class StoryNPC
    {
        /// <summary>
        /// The class is Serializable so the array of knot and animator pairs can be edited in the
        /// Inspector.
        /// </summary>
        [Tooltip("Имя узла в Inky (knot), например: grandma_event")]
        public string inkKnot;

        [Tooltip("NPCSlideAnimator на 2D-модели сюжетного NPC")]
        public NPCSlideAnimator npcAnimator;
    }
}
