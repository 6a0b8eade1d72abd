using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Shows on the game-over screen how many clients were served and how many mistakes of each type
/// were made. WarningSystem calls ShowStats when the game ends.
/// </summary>
public class GameOverPanel : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TMP_Text statsText;

    public void ShowStats(int clientsServed, Dictionary<WarningSystem.MistakeType, int> mistakeStats)
    {
        if (statsText == null) return;

        // Одна строка на каждый тип ошибки, в порядке перечисления
        string text = $"Clients served: {clientsServed}";
        foreach (var pair in mistakeStats)
            text += $"\n{pair.Key}: {pair.Value}";

        statsText.text = text;
    }
}
