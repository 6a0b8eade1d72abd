/*
 * Describes a client event: its text and history for a generated client, which decision is correct
 * or neutral, and which mistake type a decision counts as.
 */
using UnityEngine;

public interface IEvent
{
    string GetEventText(CharacterGenerator client);
    string GetHistoryText(CharacterGenerator client);
    bool IsApproveCorrect(CharacterGenerator client);
    bool IsDeclineCorrect(CharacterGenerator client);
    bool IsNeutral(CharacterGenerator client);
    WarningSystem.MistakeType GetMistakeType(CharacterGenerator cg, bool wasApproved);
}
