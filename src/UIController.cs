/*
 * Drives a menu button. Pointer enter and exit swap the button's image color and a world
 * background sprite, restoring the values captured in Start. ExitGame quits the application.
 * LoadSceneWithFade raises a CanvasGroup's alpha from 0 to 1 over fadeDuration, waits one more
 * second, then loads the scene named by sceneToLoadName. The pointer callbacks come from the
 * EventSystem, so they need one in the scene and a raycast target on this object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("1. Выход из игры")]

    [Header("2. Настройки цвета кнопки (UI)")]
    [SerializeField] private Button targetButton;
    [SerializeField] private Color hoverColor = Color.cyan;
    private Color originalButtonColor;

    [Header("3. Настройки смены фона (World Sprite)")]
    [SerializeField] private SpriteRenderer sceneBackgroundRenderer;
    [SerializeField] private Sprite hoverSprite;
    private Sprite originalSprite;

    [Header("4. Настройки фейда и загрузки сцены")]
    [SerializeField] private CanvasGroup fadeCanvasGroup;
    [SerializeField] private string sceneToLoadName;
    [SerializeField] private float fadeDuration = 0.5f;

    void Start()
    {
        // Запоминаем исходные параметры при запуске
        if (targetButton != null)
        {
            // OnPointerExit restores these captured values, so any later change to the button
            // color or background sprite is overwritten on the next exit.
            originalButtonColor = targetButton.image.color;
        }

        if (sceneBackgroundRenderer != null)
        {
            originalSprite = sceneBackgroundRenderer.sprite;
        }
    }

    // ==========================================
    // ВЫХОД ИЗ ИГРЫ
    // ==========================================
    public void ExitGame()
    {
        Debug.Log("Выход из игры...");
        
        // Ignored while playing in the Editor; only a built player closes.
        Application.Quit();
    }

    // ==========================================
    // ЭФФЕКТ НАВЕДЕНИЯ
    // ==========================================

    // Вызывается когда курсор мыши заходит в зону кнопки
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Изменяем цвет кнопки
        if (targetButton != null)
        {
            targetButton.image.color = hoverColor;
        }

        // Меняем спрайт на фоне
        if (sceneBackgroundRenderer != null && hoverSprite != null)
        {
            sceneBackgroundRenderer.sprite = hoverSprite;
        }
    }

    // Вызывается когда курсор мыши выходит за пределы кнопки
    public void OnPointerExit(PointerEventData eventData)
    {
        // Возвращаем исходный цвет кнопки
        if (targetButton != null)
        {
            targetButton.image.color = originalButtonColor;
        }

        // Возвращаем исходный спрайт фона
        if (sceneBackgroundRenderer != null)
        {
            sceneBackgroundRenderer.sprite = originalSprite;
        }
    }

    // ==========================================
    // ФЕЙД И СМЕНА СЦЕНЫ
    // ==========================================
    public void LoadSceneWithFade()
    {
        StartCoroutine(FadeAndLoadRoutine());
    }

    private IEnumerator FadeAndLoadRoutine()
    {
        // Without a fade group, or with fadeDuration at or below 0, no fading happens and only the
        // one-second pause comes before loading.
        if (fadeCanvasGroup != null)
        {
            float currentTime = 0f;

            // Постепенно увеличиваем прозрачность экрана фейда
            while (currentTime < fadeDuration)
            {
                currentTime += Time.deltaTime;
                // The last step can pass fadeDuration, but Lerp clamps its t, so alpha ends at
                // exactly 1. With fadeDuration 0.5 and 0.2 s frames, alpha goes 0.4, 0.8, 1.
                fadeCanvasGroup.alpha = Mathf.Lerp(0f, 1f, currentTime / fadeDuration);
                yield return null;
            }
        }

        // Выдерживаем паузу в 1 секунду после завершения фейда
        yield return new WaitForSeconds(1f);

        // Загружаем указанную сцену
        if (!string.IsNullOrEmpty(sceneToLoadName))
        {
            SceneManager.LoadScene(sceneToLoadName);
        }
        else
        {
            Debug.LogError("Имя сцены не указано!");
        }
    }
}
