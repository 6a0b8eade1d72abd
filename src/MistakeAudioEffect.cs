/*
 * Maps a mistake count onto target values for three exposed AudioMixer parameters, named by
 * delayParam, decayParam and wetmixParam, and glides the mixer to them over lerpDuration seconds.
 * UpdateEffect computes the targets and restarts the glide coroutine. The coroutine reads the
 * mixer's current values as its starting point, so a call that arrives mid-glide continues from
 * wherever the previous glide had reached.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class MistakeAudioEffect : MonoBehaviour
{
    [Header("Audio Mixer")]
    public AudioMixer audioMixer;

    [Header("Exposed parameter names (точно как в Mixer)")]
    public string delayParam   = "EchoDelay";
    public string decayParam   = "EchoDecay";
    public string wetmixParam  = "EchoWetmix";

    [Header("Значения при 0 ошибках")]
    public float startDelay  = 1f;

    [Header("Целевые значения при максимуме ошибок")]
    public float targetDelay  = 1197f;
    public float targetDecay  = 0.197f;
    public float targetWetmix = 1f;

    [Header("Настройки")]
    public int maxMistakes = 6;

    [Tooltip("Время плавного перехода при каждой новой ошибке (сек)")]
    public float lerpDuration = 1.5f;

    /// <summary>
    /// There is no initializer, so unless it is set in the Inspector, the zero-mistake decay and
    /// wet mix are 0.
    /// </summary>
    public float startDecay;

    public float startWetmix;

    private Coroutine _lerpCoroutine;

    public void UpdateEffect(int mistakeCount)
    {
        // This is the fraction of the way from start to target values. With maxMistakes 6, three
        // mistakes give t 0.5, so the delay becomes Lerp(1, 1197, 0.5) = 599. Counts above 6 clamp
        // to 1 and negative counts clamp to 0.
        float t = Mathf.Clamp01((float)mistakeCount / maxMistakes);

        float toDelay  = Mathf.Lerp(startDelay,  targetDelay,  t);
        float toDecay  = Mathf.Lerp(startDecay,  targetDecay,  t);
        float toWetmix = Mathf.Lerp(startWetmix, targetWetmix, t);

        // Only one glide runs at a time; otherwise two coroutines would write competing values
        // every frame.
        if (_lerpCoroutine != null)
            StopCoroutine(_lerpCoroutine);

        _lerpCoroutine = StartCoroutine(LerpToValues(toDelay, toDecay, toWetmix));
    }

    private IEnumerator LerpToValues(float toDelay, float toDecay, float toWetmix)
    {
        audioMixer.GetFloat(delayParam,  out float fromDelay);
        audioMixer.GetFloat(decayParam,  out float fromDecay);
        audioMixer.GetFloat(wetmixParam, out float fromWetmix);

        float elapsed = 0f;

        // With lerpDuration at or below 0 the loop never runs, and the assignments after it jump
        // straight to the targets.
        while (elapsed < lerpDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / lerpDuration);

            audioMixer.SetFloat(delayParam,  Mathf.Lerp(fromDelay,  toDelay,  t));
            audioMixer.SetFloat(decayParam,  Mathf.Lerp(fromDecay,  toDecay,  t));
            audioMixer.SetFloat(wetmixParam, Mathf.Lerp(fromWetmix, toWetmix, t));

            yield return null;
        }

        audioMixer.SetFloat(delayParam,  toDelay);
        audioMixer.SetFloat(decayParam,  toDecay);
        audioMixer.SetFloat(wetmixParam, toWetmix);
    }
}
