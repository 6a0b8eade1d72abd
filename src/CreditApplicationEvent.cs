/*
 * Builds a credit application for the current client and judges the player's answer against it.
 * GetEventText must run first for each client: it resets the negative-record count, builds a fresh
 * random history and returns the application card. The history getter and the decision checks only
 * read what that call stored. The verdict depends only on the client's age against an inclusive 18
 * to 70 range and on how many negative history lines were generated. The amount, term and purpose
 * on the card take no part in any check.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreditApplicationEvent : IEvent
{
    private static readonly int[] LoanAmounts = { 500, 1000, 2500, 5000, 10000, 20000 };
    private static readonly int[] LoanTerms = { 6, 12, 24, 36, 48, 60 };
    private static readonly string[] LoanReasons = {
        "home renovation", "medical expenses", "education fees",
        "purchasing a vehicle", "starting a small business", "debt consolidation"
    };

    private const int MinCreditAge = 18;
    private const int MaxCreditAge = 70;
    private const int MaxNegativeRecord = 2;

    // ── Внутренние поля ───────────────────────────────────────

    private string _lastHistory = "";
    /// <summary>
    /// Counts the ✗ lines in the last built history. It stays 0 when no records were drawn.
    /// </summary>
    private int _negativeCount = 0;   // подсчитываем при генерации

    // ── Тексты ────────────────────────────────────────────────

    /// <summary>Карточка заявки (левая панель).</summary>
    public string GetEventText(CharacterGenerator client)
    {
        _negativeCount = 0;
        _lastHistory = BuildCreditHistory();

        int amount = LoanAmounts[Random.Range(0, LoanAmounts.Length)];
        int term = LoanTerms[Random.Range(0, LoanTerms.Length)];
        string reason = LoanReasons[Random.Range(0, LoanReasons.Length)];

        // The card shows the amount with thousands separators, so 10000 appears as $10,000 under
        // an English culture.
        return "CREDIT APPLICATION\n\n"
             + $"Applicant : {client.FirstName} {client.LastName}\n"
             + $"Age       : {client.Age}\n"
             + $"Gender    : {client.Gender}\n\n"
             + $"Requested amount : ${amount:N0}\n"
             + $"Repayment term   : {term} months\n"
             + $"Purpose          : {reason}\n\n"
             + "Please review and make a decision.";
    }

    /// <summary>История кредитования (правая панель).</summary>
    public string GetHistoryText(CharacterGenerator client)
    {
        return _lastHistory;
    }

    // ════════════════════════════════════
    //  ЛОГИКА КРЕДИТНОГО ОТДЕЛА
    // ════════════════════════════════════

    private string BuildCreditHistory()
    {
        int records = Random.Range(0, 6);   // 0..5

        // With zero records a fixed text is returned and the negative count stays at zero, so the
        // client cannot be neutral or rejected for history.
        if (records == 0)
            return "No credit history on record.";

        var usedTimes = new List<string>();
        var lines = new List<string>();

        for (int i = 0; i < records; i++)
        {
            string time;
            int guard = 0;
            // Redraws the time label until it is unused in this history, for up to 20 draws. With
            // 8 labels and at most 5 records, a repeat remains possible only when every draw
            // collides.
            do { time = TimeAgo[Random.Range(0, TimeAgo.Length)]; guard++; }
            while (usedTimes.Contains(time) && guard < 20);
            usedTimes.Add(time);

            bool positive = Random.Range(0, 2) == 0;
            string template = positive
                ? PositiveRecords[Random.Range(0, PositiveRecords.Length)]
                : NegativeRecords[Random.Range(0, NegativeRecords.Length)];

            // This count is the only part of the history that, together with age, decides the
            // verdict.
            if (!positive) _negativeCount++;

            int amount = LoanAmounts[Random.Range(0, LoanAmounts.Length)];
            int months = new int[] { 3, 6, 12, 18, 24 }[Random.Range(0, 5)];
            string mark = positive ? "✓" : "✗";

            // Templates use {0} for the amount, {1} for the time label and {2} for the month
            // count. string.Format ignores arguments a template does not mention, giving for
            // example "✗ Bankruptcy filing on record (7 years ago)".
            lines.Add(mark + " " + string.Format(template, amount, time, months));
        }

        return string.Join("\n", lines);
    }

    /// <summary>
    /// Both bounds are inclusive, so ages 18 and 70 pass while 17 and 71 fail.
    /// </summary>
    private bool AgeValid(CharacterGenerator client)
    {
        return client.Age >= MinCreditAge && client.Age <= MaxCreditAge;
    }

    public bool IsApproveCorrect(CharacterGenerator client)
    {
        // Одобряем только если возраст в норме и нет ни одной отрицательной записи
        return AgeValid(client) && _negativeCount == 0;
    }

    public bool IsDeclineCorrect(CharacterGenerator client)
    {
        // Отказываем если возраст не проходит ИЛИ отрицательных записей >= 2
        return !AgeValid(client) || _negativeCount >= MaxNegativeRecord;
    }

    /// <summary>
    /// EventManager asks this before either correctness check. With exactly one negative record,
    /// neither answer scores. With 0 negatives a decline is wrong, and with 2 or more an approval
    /// is wrong.
    /// </summary>
    public bool IsNeutral(CharacterGenerator client)
    {
        // Нейтрально: возраст в норме, но есть 1 отрицательная запись — нет правильного ответа
        return AgeValid(client) && _negativeCount == 1;
    }

    // ── Score и Mistake ───────────────────────────────────────

    public WarningSystem.MistakeType GetMistakeType(CharacterGenerator cg, bool wasApproved)
    {
        // The result depends only on age. A client outside the age range reports WrongAgeLoan, and
        // any other mistake is attributed to credit history.
        if (!AgeValid(cg)) return WarningSystem.MistakeType.WrongAgeLoan;
        return WarningSystem.MistakeType.BadCreditHistory;
    }

    // ── Данные ────────────────────────────────────────────────

    private static readonly string[] PositiveRecords = {
        "Loan of ${0} fully repaid on time ({1} ago)",
        "Credit card balance cleared with no delays ({1} ago)",
        "Mortgage installments paid consistently for {2} months ({1} ago)",
        "Personal loan of ${0} closed ahead of schedule ({1} ago)",
        "No missed payments on record for {2} months ({1} ago)",
    };

    private static readonly string[] NegativeRecords = {
        "Missed {2} payment(s) on a loan of ${0} ({1} ago)",
        "Account sent to collections — outstanding balance ${0} ({1} ago)",
        "Late payment reported on credit card ({1} ago)",
        "Loan of ${0} defaulted, partial recovery only ({1} ago)",
        "Bankruptcy filing on record ({1} ago)",
    };

    private static readonly string[] TimeAgo = {
        "3 months", "6 months", "1 year", "2 years",
        "3 years", "5 years", "7 years", "10 years",
    };
}
