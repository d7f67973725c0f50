// Stand-in for I2 Localization (I2.Loc): terms from Resources "I2Languages" (JSON: language -> term -> text).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc;

public static class ScriptLocalization
{
    /// <summary>The term in the current language (else the first language), or null when unknown.</summary>
    public static string Get(string Term, bool FixForRTL = true, int maxLineLengthAtRTL = 0) => LocalizationManager.Translate(Term);
}

/// <summary>The languages of the language source and the current one.</summary>
public static class LocalizationManager
{
    static Dictionary<string, Dictionary<string, string>> s_terms;

    static Dictionary<string, Dictionary<string, string>> Terms
    {
        get
        {
            if (s_terms != null) return s_terms;
            s_terms = new Dictionary<string, Dictionary<string, string>>();
            if (Resources.Load("I2Languages") is TextAsset source)
                using (var doc = JsonDocument.Parse(source.text))
                    foreach (var language in doc.RootElement.EnumerateObject())
                        s_terms[language.Name] = language.Value.EnumerateObject().ToDictionary(t => t.Name, t => t.Value.GetString());
            return s_terms;
        }
    }

    public static List<string> GetAllLanguages() => Terms.Keys.ToList();
    public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true) => Terms.ContainsKey(Language);

    /// <summary>PlayerPrefs "I2 Language" when known, else the first language; setting a known one stores it there.</summary>
    public static string CurrentLanguage
    {
        get
        {
            string stored = PlayerPrefs.GetString("I2 Language", "");
            return HasLanguage(stored) ? stored : Terms.Keys.FirstOrDefault() ?? "";
        }
        set { if (HasLanguage(value)) PlayerPrefs.SetString("I2 Language", value); }
    }

    internal static string Translate(string term)
    {
        if (Terms.Count == 0) return null;
        return Terms[CurrentLanguage].TryGetValue(term, out var text) || Terms.Values.First().TryGetValue(term, out text) ? text : null;
    }
}
