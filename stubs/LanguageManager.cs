// A small working replacement for the language-pack plug-in: a pack is a "key=text" file per
// language in the Languages folder beside the program.
using System.IO;
using System.Linq;
using UnityEngine;

public enum Language { En, Ru, Ukr }

public static class LanguageManager
{
    public static bool PackLoaded { get; private set; }

    public static void LoadLanguageFile(Language language)
    {
        var strings = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Languages", language + ".txt"))
            .Where(line => line.Contains('='))
            .Select(line => line.Split('=', 2))
            .ToDictionary(pair => pair[0], pair => pair[1]);
        Debug.Log("Language pack " + language + " loaded: " + strings["language"]);
        PackLoaded = true;
    }
}
