/*
 * Reveals a string into textComponent one character at a time, waiting typingSpeed seconds after
 * each and playing typeSound for every non-whitespace character. StartTyping cancels any reveal in
 * progress before starting. StopTyping halts it and leaves the partly typed text for the caller to
 * replace. At 0.05 s per character, a 40-character line takes about 2 s.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class TypewriterEffect : MonoBehaviour
{
    [Header("Компоненты UI")]
    [SerializeField] private TextMeshProUGUI textComponent;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip typeSound;

    [Header("Настройки эффекта")]
    [SerializeField] private float typingSpeed = 0.05f; // Задержка между буквами

    private Coroutine typingCoroutine;

    public void StartTyping(string fullText)
    {
        // Если до этого что-то печаталось, прерываем
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
        }

        typingCoroutine = StartCoroutine(TypeTextRoutine(fullText));
    }

    public void StopTyping()
    {
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            typingCoroutine = null;
        }
    }

    private IEnumerator TypeTextRoutine(string textToType)
    {
        textComponent.text = "";

        foreach (char letter in textToType.ToCharArray())
        {
            textComponent.text += letter;

            if (audioSource != null && typeSound != null && !char.IsWhiteSpace(letter))
            {
                audioSource.PlayOneShot(typeSound);
            }

            yield return new WaitForSeconds(typingSpeed);
        }

        // Cleared so that StopTyping after a finished reveal does nothing.
        typingCoroutine = null;
    }
}
