/*
 * Moves this object between three local positions, offscreenLeft, centerPosition and
 * offscreenRight, writing either the RectTransform's anchoredPosition3D or transform.localPosition
 * depending on mode. SlideIn activates the object, places it at the left, moves it to the center,
 * then enables the slot objects and runs its callback. SlideOut disables the slots, moves to the
 * right, deactivates the object and runs its callback. Each slide replaces the previous one
 * through a single stored coroutine handle.
 */
using UnityEngine;
using System.Collections;

public class NPCSlideAnimator : MonoBehaviour
{
    public enum Mode { UI_RectTransform, World_Transform }

    [Header("Режим")]
    public Mode mode = Mode.World_Transform;

    [Header("Позиции (локальные)")]
    public Vector3 offscreenLeft  = new Vector3(-12f, 0f, 0f);
    public Vector3 centerPosition = new Vector3(0f, 0f, 0f);
    public Vector3 offscreenRight = new Vector3(12f, 0f, 0f);

    [Header("Скорость")]
    public float slideSpeed   = 8f;
    public float snapDistance = 0.05f;

    [Header("Дополнительные объекты")]
    [Tooltip("Объекты, которые активируются при достижении Center Position")]
    public GameObject slot1;
    public GameObject slot2;

    private RectTransform _rect;
    private Coroutine _current;

    void Awake()
    {
        // _rect is fetched only here, so if mode is switched to UI after Awake, the null checks in
        // GetPos and SetPos fall back to transform.
        if (mode == Mode.UI_RectTransform)
            _rect = GetComponent<RectTransform>();

        SetSlotsActive(false);
    }

    public void SlideIn(System.Action onArrived = null)
    {
        StopCurrent();
        // Activation must come before StartCoroutine, which Unity refuses to run on an inactive
        // GameObject.
        gameObject.SetActive(true);
        SetPos(offscreenLeft);
        SetSlotsActive(false);
        _current = StartCoroutine(SlideTo(centerPosition, () =>
        {
            SetSlotsActive(true);
            onArrived?.Invoke();
        }));
    }

    public void SlideOut(System.Action onExited = null)
    {
        StopCurrent();
        SetSlotsActive(false);
        _current = StartCoroutine(SlideTo(offscreenRight, () =>
        {
            gameObject.SetActive(false);
            onExited?.Invoke();
        }));
    }

    private void SetSlotsActive(bool active)
    {
        if (slot1 != null) slot1.SetActive(active);
        if (slot2 != null) slot2.SetActive(active);
    }

    private IEnumerator SlideTo(Vector3 target, System.Action callback)
    {
        while (true)
        {
            Vector3 current  = GetPos();
            // Each frame moves slideSpeed * deltaTime. At speed 8 and 60 fps that is about 0.133
            // units, so the 12-unit trip from offscreenLeft to centerPosition takes about 1.5 s.
            Vector3 next     = Vector3.MoveTowards(current, target, slideSpeed * Time.deltaTime);
            SetPos(next);
            // Within snapDistance the position is set exactly to the target, and the callback runs
            // in this same frame.
            if (Vector3.Distance(next, target) <= snapDistance)
            {
                SetPos(target);
                break;
            }
            yield return null;
        }
        callback?.Invoke();
    }

    private void StopCurrent()
    {
        // Stopping the old coroutine also drops its callback, so a SlideIn cancelled by SlideOut
        // never enables the slots or fires onArrived.
        if (_current != null) { StopCoroutine(_current); _current = null; }
    }

    private Vector3 GetPos() =>
        (mode == Mode.UI_RectTransform && _rect != null) ? _rect.anchoredPosition3D : transform.localPosition;

    private void SetPos(Vector3 p)
    {
        if (mode == Mode.UI_RectTransform && _rect != null)
            _rect.anchoredPosition3D = p;
        else
            transform.localPosition = p;
    }
}
