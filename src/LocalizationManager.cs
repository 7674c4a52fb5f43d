using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serves the texts of the current language from the languages file, and the font that suits the
/// language's script. Reached as LocalizationManager.Instance.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance { get; private set; }

    public Font NotoFontEastern;
    public Font NotoFontARABIC;
    public Font NotoFontTHAI;
    public Font CocogooseFont;

    /// <summary>The languages file: a list of Language entries, the first one the default.</summary>
    [SerializeField]
    TextAsset languagesFile;

    [System.Serializable]
    class LanguageList
    {
        public List<Language> languages = new List<Language>();
    }

    Language currentLanguage;
    Dictionary<string, string> texts = new Dictionary<string, string>();

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
        List<Language> languages = JsonUtility.FromJson<LanguageList>(languagesFile.text).languages;
        currentLanguage = languages[0];
        foreach (TextKeyValue entry in currentLanguage.textKeyValueList)
        {
            texts[entry.key] = entry.value;
        }
    }

    /// <summary>The text for a key; a key with no text comes back as itself, so a gap shows on screen.</summary>
    public string GetText(string key)
    {
        string value;
        return texts.TryGetValue(key, out value) ? value : key;
    }

    public int GetCurrentLanguage()
    {
        return currentLanguage.languageID;
    }

    /// <summary>The same choice LocalizationUIText makes by language id.</summary>
    public Font GetFont()
    {
        int id = GetCurrentLanguage();
        if (new List<int> { 4, 5, 9, 10, 16 }.Contains(id))
        {
            return NotoFontEastern;
        }
        if (id == 1)
        {
            return NotoFontARABIC;
        }
        if (id == 15)
        {
            return NotoFontTHAI;
        }
        return CocogooseFont;
    }
}
