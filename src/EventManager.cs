/*
 * Runs the client loop. Each turn it picks who appears, shows the event card, scores the player's
 * approve or decline answer and moves on. A warning NPC or story NPC takes the turn first when its
 * system accepts it. Otherwise a random client is generated and a random event type is drawn.
 * After an answer the NPC slides out, DayManager may end the day, and the loop repeats until
 * WarningSystem's mistake count reaches its threshold.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class EventManager : MonoBehaviour
{
    [Header("References")]
    public CharacterGenerator characterGenerator;
    public WarningSystem warningSystem;
    public StoryNPCManager storyNPCManager;
    public DayManager dayManager;

    [Header("Regular NPC")]
    [Tooltip("NPCSlideAnimator обычного NPC — въезжает при каждом новом клиенте")]
    public NPCSlideAnimator regularNPCAnimator;

    [Header("UI — Event Panel")]
    public GameObject eventPanel;
    public TMP_Text eventText;
    public TMP_Text historyText;
    public Button approveButton;
    public Button declineButton;

    [Header("UI — Score (optional)")]
    public TMP_Text scoreText;

    private int _score = 0;
    private IEvent _currentEvent;
    private IEvent[] _events;

    // ─────────────────────────────────────────

    private void Awake()
    {
        _events = new IEvent[]
        {
            new CreditApplicationEvent(),
            new OpenAccountEvent(),
        };
    }

    private void Start()
    {
        approveButton.onClick.AddListener(OnApprove);
        declineButton.onClick.AddListener(OnDecline);
        // When a CutsceneManager is present, it starts the first turn after its fade, so starting
        // here as well would show two events.
        if (FindObjectOfType<CutsceneManager>() == null)
            ShowRandomEvent();
    }

    public void ShowRandomEvent()
    {
        if (IsGameOver()) return;

        // An accepting warning or story NPC takes the whole turn, and no client is generated.
        if (warningSystem != null && warningSystem.TryShowWarningNPC()) return;
        if (storyNPCManager != null && storyNPCManager.TryTriggerStoryNPC()) return;

        if (_events == null || _events.Length == 0)
        {
            Debug.LogError("[EventManager] No events registered.");
            return;
        }

        // Order matters here. The event text reads the freshly generated client. For credit
        // applications, GetEventText builds the history that GetHistoryText and the decision
        // checks read afterwards.
        characterGenerator.Generate();
        _currentEvent = _events[Random.Range(0, _events.Length)];
        eventText.text = _currentEvent.GetEventText(characterGenerator);

        if (historyText != null)
        {
            string histTxt = _currentEvent.GetHistoryText(characterGenerator);
            historyText.text = histTxt;
            // An empty history string hides the history label.
            historyText.gameObject.SetActive(!string.IsNullOrEmpty(histTxt));
        }

        // The panel stays hidden until the NPC finishes sliding in, so no answer can be given
        // mid-animation.
        eventPanel.SetActive(false);

        if (regularNPCAnimator != null)
            regularNPCAnimator.SlideIn(() =>
            {
                eventPanel.SetActive(true);
            });
        else
            eventPanel.SetActive(true);
    }

    private void OnApprove()
    {
        if (_currentEvent == null || IsGameOver()) return;

        // A neutral case changes neither the score nor the mistakes, but it still counts as a
        // served client and advances the turn.
        if (_currentEvent.IsNeutral(characterGenerator))
        {
            Debug.Log($"[EventManager] APPROVED | ~ Neutral | Score: {_score}");
        }
        else
        {
            bool correct = _currentEvent.IsApproveCorrect(characterGenerator);
            HandleResult(correct, true);
        }

        if (warningSystem != null)
            warningSystem.RegisterClientServed();

        NextEvent();
    }

    private void OnDecline()
    {
        if (_currentEvent == null || IsGameOver()) return;

        if (_currentEvent.IsNeutral(characterGenerator))
        {
            Debug.Log($"[EventManager] DECLINED | ~ Neutral | Score: {_score}");
        }
        else
        {
            bool correct = _currentEvent.IsDeclineCorrect(characterGenerator);
            HandleResult(correct, false);
        }

        if (warningSystem != null)
            warningSystem.RegisterClientServed();

        NextEvent();
    }

    private void HandleResult(bool correct, bool approved)
    {
        ChangeScore(correct ? +1 : -1);

        if (!correct && warningSystem != null)
        {
            var mistakeType = _currentEvent.GetMistakeType(characterGenerator, approved);

            // Wrong approvals go to RegisterMistake, and wrong declines go to
            // RegisterMistakeStatOnly.
            if (approved)
                warningSystem.RegisterMistake(mistakeType);
            else
                warningSystem.RegisterMistakeStatOnly(mistakeType);
        }

        string label = correct ? "✓ Correct" : "✗ Wrong";
        string action = approved ? "APPROVED" : "DECLINED";
        Debug.Log($"[EventManager] {action} | {label} | Score: {_score}");
    }

    private void ChangeScore(int delta)
    {
        _score += delta;
        if (scoreText != null)
            scoreText.text = $"Score: {_score}";
    }

    private void NextEvent()
    {
        eventPanel.SetActive(false);

        // Once the game is over, the panel stays hidden and no further turn is scheduled.
        if (IsGameOver()) return;

        // Without an animator, a fixed 0.5 second delay takes the place of the slide-out.
        if (regularNPCAnimator != null)
            regularNPCAnimator.SlideOut(() => { AfterClientLeaves(); });
        else
            Invoke(nameof(AfterClientLeaves), 0.5f);
    }

    private void AfterClientLeaves()
    {
        if (IsGameOver()) return;

        // Проверяем — день закончился?
        if (dayManager != null && dayManager.RegisterClient())
            return; // DayManager сам покажет панель и вызовет ShowRandomEvent

        ShowRandomEvent();
    }

    private bool IsGameOver()
    {
        // Without a WarningSystem, the game never ends.
        if (warningSystem == null) return false;
        // The game ends once WarningSystem reports gameOverThreshold or more mistakes.
        return warningSystem.GetMistakeCount() >= warningSystem.gameOverThreshold;
    }
}
