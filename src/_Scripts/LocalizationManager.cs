using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    Dictionary<string, string> localizedText = new Dictionary<string, string>();
    string language;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);

        language = Application.systemLanguage is SystemLanguage.Chinese or SystemLanguage.ChineseSimplified or SystemLanguage.ChineseTraditional ? "zh" : "en";
        foreach (string line in File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, language + ".txt")))
        {
            // Split at the first '=' only, so a value may itself contain '='; every line needs
            // one, since pair[1] must exist.
            string[] pair = line.Split('=', 2);
            localizedText[pair[0]] = pair[1];
        }
    }

    public string GetLocalizedValue(string key)
    {
        // A key missing from the language file throws KeyNotFoundException.
        return localizedText[key];
    }

    public string GetLocalizedValueReplace(string key, string token, string value)
    {
        return GetLocalizedValue(key).Replace(token, value);
    }

    public string GetCurrentLanguage()
    {
        return language;
    }
}
