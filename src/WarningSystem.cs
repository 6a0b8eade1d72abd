/*
 * Counts player mistakes and escalates them, first to a warning NPC and then to a game-over panel
 * with per-type stats. A wrong approval adds one game-over point at once, while wrong declines add
 * a point only every wrongDeclinesPerPoint declines. Reaching warningThreshold exactly only sets a
 * pending flag; the warning plays when a caller invokes TryShowWarningNPC. That call hides the
 * regular NPC, slides the warning NPC in, and lets Update advance the lines on mouse clicks. After
 * the last line the NPC slides out, the regular NPC returns and EventManager shows a random event.
 * Reaching gameOverThreshold hides the warning UI and opens the game-over panel.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class WarningSystem : MonoBehaviour
{
    public enum MistakeType
    {
        WrongAgeLoan,
        BadCreditHistory,
        UnderageAccount
    }

    [Header("References")]
    public EventManager eventManager;
    public StoryNPCManager storyNPCManager;
    public MistakeAudioEffect mistakeAudio; 

    [Header("Warning NPC")]
    [Tooltip("NPCSlideAnimator на модели варнинг-NPC")]
    public NPCSlideAnimator warningNPCAnimator;
    public GameObject dialogPanel;
    public TMP_Text dialogText;

    [Header("Warning lines (click to advance)")]
    [TextArea] public string[] warningLines = new string[]
    {
        "We need to talk.",
        "You are making too many mistakes.",
        "One more and you are fired."
    };

    [Header("Game Over")]
    public GameObject gameOverPanel;

    [Header("Settings")]
    public int warningThreshold = 3;
    public int gameOverThreshold = 6;
    [Tooltip("How many wrong declines equal 1 game-over point")]
    public int wrongDeclinesPerPoint = 3;

    /// <summary>
    /// Holds game-over points, not raw mistakes, so wrong declines raise it only partly.
    /// </summary>
    private int _mistakeCount = 0;
    private int _wrongDeclineCount = 0; // counter for wrong declines
    private int _clientsServed = 0;     // счётчик обслуженных клиентов для экрана поражения
    /// <summary>
    /// Every key is seeded with zero because the register methods increment through the indexer,
    /// which throws for a missing key.
    /// </summary>
    private readonly Dictionary<MistakeType, int> _mistakeStats = new Dictionary<MistakeType, int>
    {
        { MistakeType.WrongAgeLoan,        0 },
        { MistakeType.BadCreditHistory,    0 },
        { MistakeType.UnderageAccount,     0 }
    };
    private bool _warningNPCActive = false;
    private bool _waitingForClick = false;
    private int _currentLineIndex = 0;

    void Start()
    {
        if (warningNPCAnimator != null)
            warningNPCAnimator.gameObject.SetActive(false);

        if (dialogPanel != null)
            dialogPanel.SetActive(false);

        if (gameOverPanel != null)
            gameOverPanel.SetActive(false);
    }

    void Update()
    {
        // Clicks advance the dialog only while a line is on screen, so clicks during the slide-in
        // are ignored.
        if (_warningNPCActive && _waitingForClick && Input.GetMouseButtonDown(0))
            ShowNextWarningLine();
    }

    public void RegisterMistake(MistakeType type)
    {
        _mistakeStats[type]++;
        AddGameOverPoint();
        Debug.Log($"[WarningSystem] Wrong approval: {type} | Game-over counter: {_mistakeCount}");
    }

    // wrong decline: goes to stats; every wrongDeclinesPerPoint declines add a game-over point
    public void RegisterMistakeStatOnly(MistakeType type)
    {
        _mistakeStats[type]++;
        _wrongDeclineCount++;
        Debug.Log($"[WarningSystem] Wrong decline (stat only): {type} | Decline counter: {_wrongDeclineCount}");

        // With wrongDeclinesPerPoint = 3, the 3rd, 6th and 9th wrong declines each add a point, so
        // six wrong declines equal two approval mistakes.
        if (_wrongDeclineCount % wrongDeclinesPerPoint == 0)
        {
            Debug.Log($"[WarningSystem] {wrongDeclinesPerPoint} wrong declines → +1 game-over point");
            AddGameOverPoint();
        }
    }

    /// <summary>
    /// The parameterless overload records the mistake as WrongAgeLoan.
    /// </summary>
    public void RegisterMistake()
    {
        RegisterMistake(MistakeType.WrongAgeLoan);
    }

    /// <summary>
    /// This counter only feeds the game-over stats.
    /// </summary>
    public void RegisterClientServed()
    {
        _clientsServed++;
    }

    public void ResetAll()
    {
        _mistakeCount = 0;
        _wrongDeclineCount = 0;
        _clientsServed = 0;
        _warningNPCActive = false;
        _waitingForClick = false;
        // The keys are copied first, because assigning through the indexer while enumerating Keys
        // directly would invalidate the enumerator.
        foreach (var type in new List<MistakeType>(_mistakeStats.Keys))
            _mistakeStats[type] = 0;

        if (warningNPCAnimator != null)
            warningNPCAnimator.gameObject.SetActive(false);

        if (dialogPanel != null)
            dialogPanel.SetActive(false);

        if (gameOverPanel != null)
            gameOverPanel.SetActive(false);
    }

    /// <summary>
    /// This returns game-over points, including those earned from wrong declines.
    /// </summary>
    public int GetMistakeCount()     => _mistakeCount;
    public int GetWrongDeclineCount() => _wrongDeclineCount;

    /// <summary>
    /// It returns false when no warning is pending, so the caller can continue normally; true means
    /// the warning has taken over the screen.
    /// </summary>
    public bool TryShowWarningNPC()
    {
        if (!_warningNPCActive) return false;
        ShowWarningNPCPanel();
        return true;
    }

    private void AddGameOverPoint()
    {
        _mistakeCount++;

        if (mistakeAudio != null)
            mistakeAudio.UpdateEffect(_mistakeCount);

        // Game over is checked first, and the warning needs exact equality. With thresholds 3 and
        // 6, point 3 warns, points 4 and 5 do nothing, and point 6 ends the game.
        if (_mistakeCount >= gameOverThreshold)
            TriggerGameOver();
        else if (_mistakeCount == warningThreshold)
            TriggerWarningNPC();
    }

    private void TriggerWarningNPC()
    {
        // Nothing is shown yet; TryShowWarningNPC later picks up this flag.
        _warningNPCActive = true;
        // Ждём следующего клиента - показываем варнинг вместо него
    }

    private void ShowWarningNPCPanel()
    {
        // The index is reset so every showing starts from the first line.
        _currentLineIndex = 0;

        if (storyNPCManager != null && storyNPCManager.regularNPCRoot != null)
            storyNPCManager.regularNPCRoot.SetActive(false);

        if (dialogPanel != null)
            dialogPanel.SetActive(true);

        // The first line waits for the slide-in callback; without an animator it appears
        // immediately.
        if (warningNPCAnimator != null)
            warningNPCAnimator.SlideIn(() => ShowNextWarningLine());
        else
            ShowNextWarningLine();
    }

    private void ShowNextWarningLine()
    {
        _waitingForClick = false;

        // With three lines, the fourth call ends the warning; an empty array ends it at once.
        if (_currentLineIndex < warningLines.Length)
        {
            if (dialogText != null)
                dialogText.text = warningLines[_currentLineIndex];

            _currentLineIndex++;
            _waitingForClick = true;
        }
        else
        {
            EndWarningNPC();
        }
    }

    private void EndWarningNPC()
    {
        // Clearing the flag makes TryShowWarningNPC return false until the warning is triggered
        // again.
        _warningNPCActive = false;
        _waitingForClick = false;

        if (dialogPanel != null)
            dialogPanel.SetActive(false);

        if (warningNPCAnimator != null)
        {
            // Restoring the regular NPC and requesting the next event are deferred until the
            // slide-out finishes.
            warningNPCAnimator.SlideOut(() =>
            {
                RestoreRegularNPC();
                if (eventManager != null)
                    eventManager.ShowRandomEvent();
            });
        }
        else
        {
            RestoreRegularNPC();
            if (eventManager != null)
                eventManager.ShowRandomEvent();
        }
    }

    private void RestoreRegularNPC()
    {
        if (storyNPCManager != null && storyNPCManager.regularNPCRoot != null)
            storyNPCManager.regularNPCRoot.SetActive(true);
    }

    private void TriggerGameOver()
    {
        // The warning UI is hidden so it doesn't sit over the game-over panel.
        if (warningNPCAnimator != null)
            warningNPCAnimator.gameObject.SetActive(false);

        if (dialogPanel != null)
            dialogPanel.SetActive(false);

        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
            // Stats are shown only if a GameOverPanel component sits on the same object.
            GameOverPanel panel = gameOverPanel.GetComponent<GameOverPanel>();
            if (panel != null)
                panel.ShowStats(_clientsServed, _mistakeStats);
        }

        Debug.Log("[WarningSystem] GAME OVER!");
    }
}
