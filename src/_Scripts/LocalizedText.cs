using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string key;

    void Start()
    {
        // Start runs after Awake, so LocalizationManager.instance is already set here.
        GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue(key);
    }
}
