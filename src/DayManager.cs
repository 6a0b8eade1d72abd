/*
 * Splits play into days, each with a random client quota. EventManager reports every served client
 * through RegisterClient. When the quota is met, the day counter advances, a new quota is picked
 * and a day panel appears. The panel accepts a click only after a delay and then asks EventManager
 * for the next event.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class DayManager : MonoBehaviour
{
    [Header("References")]
    public EventManager eventManager;

    [Header("Панель между днями")]
    public GameObject dayPanel;
    public TMP_Text dayText;
    [Tooltip("Сколько секунд показывать панель перед тем как игрок может кликнуть")]
    public float dayPanelDelay = 1f;

    [Header("Настройки")]
    public int minClientsPerDay = 4;
    public int maxClientsPerDay = 6;

    private int _currentDay = 1;
    private int _clientsThisDay = 0;
    private int _clientsNeededToday = 0;
    private bool _dayPanelActive = false;
    private bool _waitingForClick = false;

    // ─────────────────────────────────────────

    private void Awake()
    {
        // The quota is picked in Awake so that one exists before the first client can be
        // registered.
        PickClientsForDay();
    }

    private void Start()
    {
        if (dayPanel != null)
            dayPanel.SetActive(false);
    }

    private void Update()
    {
        if (_dayPanelActive && _waitingForClick && Input.GetMouseButtonDown(0))
            CloseDayPanel();
    }

    // Вызывается из EventManager когда клиент обслужен
    // Возвращает true если день закончился
    public bool RegisterClient()
    {
        _clientsThisDay++;

        // Returning true tells EventManager not to show the next client; closing the panel does
        // that instead.
        if (_clientsThisDay >= _clientsNeededToday)
        {
            StartCoroutine(ShowDayPanelRoutine());
            return true;
        }

        return false;
    }

    public int CurrentDay => _currentDay;
    public int ClientsRemainingToday => Mathf.Max(0, _clientsNeededToday - _clientsThisDay);

    // ─────────────────────────────────────────
    //  КОРУТИНА — панель появляется с задержкой
    // ─────────────────────────────────────────

    private IEnumerator ShowDayPanelRoutine()
    {
        _dayPanelActive = false;
        _waitingForClick = false;

        _currentDay++;
        _clientsThisDay = 0;
        // The next day's number and quota are set before the panel opens, so its text already
        // shows the new day.
        PickClientsForDay();

        if (dayPanel != null)
        {
            if (dayText != null)
                dayText.text = $"DAY {_currentDay}";
            dayPanel.SetActive(true);
        }

        // Clicks during this delay are ignored, because Update requires both flags and they are
        // set only after the wait.
        yield return new WaitForSeconds(dayPanelDelay);

        _dayPanelActive = true;
        _waitingForClick = true;
    }

    private void CloseDayPanel()
    {
        _dayPanelActive = false;
        _waitingForClick = false;

        if (dayPanel != null)
            dayPanel.SetActive(false);

        if (eventManager != null)
            eventManager.ShowRandomEvent();
    }

    private void PickClientsForDay()
    {
        // The integer upper bound is exclusive, hence the +1: the defaults 4 and 6 give 4, 5 or 6
        // clients.
        _clientsNeededToday = Random.Range(minClientsPerDay, maxClientsPerDay + 1);
        Debug.Log($"[DayManager] День {_currentDay}: нужно {_clientsNeededToday} клиентов.");
    }
}
