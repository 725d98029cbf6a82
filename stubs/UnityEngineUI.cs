// Stand-in for Unity's UI components (UnityEngine.UI) and scene loading (UnityEngine.SceneManagement):
// the components hold what the screen shows; a scene load takes effect at the end of the frame.
using System;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color;
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public Image image => GetComponent<Image>();
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
        public Action<string> onValueChanged;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }
    }
}
