/*
 * Keeps a process-wide language choice and its key-to-text table, loaded from one JSON file per
 * language under the program's folder. TrySetLanguage reads and parses the file first, and only on
 * success swaps the table, records the language and calls the subscribed handlers. A failure or an
 * unchanged language returns false and keeps the old state. Translate gives an empty string for a
 * missing key or when no table is loaded.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Resources;

internal class Localization
{
    internal enum Language
    {
        /// <summary>
        /// currentLanguage starts as None, so a first TrySetLanguage(None) returns false without
        /// loading.
        /// </summary>
        None,
        English,
        Korean,
    }

    private static Dictionary<string, string> translations;

    private static Language currentLanguage;
    public static Language GetCurrentLanguage()
    {
        return currentLanguage;
    }

    private static void SetCurrentLanguage(Language v)
    {
        currentLanguage = v;
    }


    private static Action<Language> languageChanged;
    public static void AddLanguageChangedHandler(Action<Language> handler)
    {
        Action<Language> current = languageChanged;
        Action<Language> previous;
        do
        {
            previous = current;
            // Retries until no other thread changed the delegate between the read and the swap, so
            // concurrent adds and removes are not lost.
            current = Interlocked.CompareExchange(ref languageChanged, previous + handler, previous);
        }
        while (current != previous);
    }
    public static void RemoveLanguageChangedHandler(Action<Language> handler)
    {
        Action<Language> current = languageChanged;
        Action<Language> previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref languageChanged, previous - handler, previous);
        }
        while (current != previous);
    }
    public static bool TrySetLanguage(Language language)
    {
        if (language == currentLanguage)
            return false;

        try
        {
            translations = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(GetLanguageFilePath(language)));
            SetCurrentLanguage(language);
            languageChanged?.Invoke(language);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static string Translate(string key)
    {
        if (translations != null && translations.TryGetValue(key, out var value))
            return value;

        return "";
    }

    private static string GetLanguageFilePath(Language language)
    {
        // Builds the path from the program's folder, e.g. Lang/English.json, also when the dotnet
        // host runs it. None maps to None.json.
        return AppContext.BaseDirectory + "/Lang/" + Enum.GetName(typeof(Language), language) + ".json";
    }
}
