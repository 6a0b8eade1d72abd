// Stand-in for the Unity engine's modules that the scripts use (UI, Events, EventSystems, Audio,
// SceneManagement) and for TextMeshPro: plain holders of what the scripts set and read.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public Image image;

        internal override Component CloneFor(GameObject owner)
        {
            var c = (Button)base.CloneFor(owner);
            c.onClick = new UnityEvent();
            return c;
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// This stub's PointerEventData carries no data, unlike Unity's, which holds the pointer
    /// position, button and hovered objects.
    /// </summary>
    public class PointerEventData { }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }

    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.Audio
{
    /// Holds the values of its exposed parameters.
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>
        /// Unity's AudioMixer is an editor asset with no public constructor; this stub instead
        /// takes its exposed parameters and their starting values as constructor arguments.
        /// </summary>
        public AudioMixer(params (string name, float value)[] exposedParameters)
        {
            foreach (var p in exposedParameters) exposed[p.name] = p.value;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// The scene is replaced at the end of the frame, as in the engine.
        public static void LoadScene(string sceneName)
        {
            if (Engine.HasScene(sceneName)) Engine.RequestScene(sceneName);
            else Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}
