/*
 * Produces an account-opening request for a generated client, with a new random account type on
 * each GetEventText call. It judges the player's decision by age alone: approving is correct at 18
 * or over, declining is correct below 18, and no case is neutral. For a client aged 17, only
 * Decline is correct.
 */
using UnityEngine;

public class OpenAccountEvent : IEvent
{
    private const int MinAccountAge = 18;

    private static readonly string[] AccountTypes =
    {
        "savings account",
        "checking account",
        "deposit account",
        "investment account"
    };

    public string GetEventText(CharacterGenerator client)
    {
        string accType = AccountTypes[Random.Range(0, AccountTypes.Length)];

        return $@"ACCOUNT OPENING REQUEST

Applicant : {client.FirstName} {client.LastName}
Age       : {client.Age}
Gender    : {client.Gender}

Account type : {accType}

The applicant requests to open a personal {accType}
in accordance with the bank's standard policy.

Please review and make a decision.";
    }

    public string GetHistoryText(CharacterGenerator client)
    {
        // No prior history is shown for this event.
        return "";
    }

    public bool IsApproveCorrect(CharacterGenerator client) =>
        client.Age >= MinAccountAge;

    public bool IsDeclineCorrect(CharacterGenerator client) =>
        client.Age < MinAccountAge;

    public bool IsNeutral(CharacterGenerator client) => false;

    /// <summary>
    /// Returns UnderageAccount whatever the client or the decision.
    /// </summary>
    public WarningSystem.MistakeType GetMistakeType(CharacterGenerator cg, bool wasApproved)
    {
        // При одобрении несовершеннолетнего — счётная ошибка (кнопка Approve).
        return WarningSystem.MistakeType.UnderageAccount;
    }
}
