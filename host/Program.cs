/*
 * The start of the game, the Unity player's part: registers the scenes, loads "lobby" and runs the
 * frame loop in real time at 60 fps until Application.Quit or the end of the input. Input is typed
 * lines on stdin, or a file named as the argument, run one after another between frames:
 *   click NAME | type NAME TEXT | set NAME VALUE | key KEY | hold KEY|mouse0 SECONDS
 *   press KEY | release KEY | axis NAME VALUE SECONDS | wait SECONDS | until TEXT SECONDS | show | quit
 * NAME is an object's name or the end of its path ("Panel/m_quitButton"); NAME#N is the N-th
 * active one so named, in hierarchy order. A word with spaces goes in double quotes. `until`
 * waits for a Debug.Log line (since the last `until`) or a visible label holding TEXT; past
 * SECONDS it prints a failure line and the program ends with exit code 1. Lines starting with #
 * are comments. Debug.Log goes to stdout.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class Program
{
    private const float FRAME = 1f / 60f;

    private static readonly BlockingCollection<string> s_lines = new BlockingCollection<string>();
    private static readonly List<string> s_log = new List<string>();
    private static int s_exitCode;

    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        new Thread(() =>
        {
            for (string line; (line = input.ReadLine()) != null;) s_lines.Add(line);
            s_lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        Debug.OnLog += (line, type) => { lock (s_log) s_log.Add(line); };

        Engine.UseThisThread();
        Scenes.Register();
        SceneManager.LoadScene(Scenes.LOBBY);
        Engine.Tick(FRAME);

        IEnumerator command = null;
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!Engine.QuitRequested && s_exitCode == 0)
        {
            while (command == null && s_lines.TryTake(out string line)) command = Run(line);
            if (command != null && !command.MoveNext()) command = null;
            if (command == null && s_lines.IsCompleted) break;

            double wait = last + FRAME - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Engine.Tick((float)Math.Min(now - last, 0.1));
            last = now;
        }
        // The player saves PlayerPrefs when it closes, whatever closed it.
        if (!Engine.QuitRequested) PlayerPrefs.Save();
        return s_exitCode;
    }

    // ********** [ Commands ]

    /// <summary>Runs one line; a command that lasts gives back the frames it still needs.</summary>
    private static IEnumerator Run(string line)
    {
        var words = Words(line);
        if (words.Count == 0 || words[0].StartsWith("#")) return null;
        Console.WriteLine("> " + line.Trim());
        string rest = string.Join(" ", words.Skip(1));
        try
        {
            switch (words[0])
            {
                case "click": Use(rest, go => UIInput.Click(go, out string reason) ? null : reason); return null;
                case "type": Use(words[1], go => UIInput.Type(go, string.Join(" ", words.Skip(2)), out string reason) ? null : reason); return null;
                case "set": Use(words[1], go => UIInput.Set(go, string.Join(" ", words.Skip(2)), out string reason) ? null : reason); return null;
                case "key": Input.Tap(Key(words[1])); return null;
                case "hold": return Hold(Key(words[1]), Number(words[2]));
                case "press": Input.Press(Key(words[1])); return null;
                case "release": Input.Release(Key(words[1])); return null;
                case "axis": return Axis(string.Join(" ", words.Skip(1).Take(words.Count - 3)), Number(words[^2]), Number(words[^1]));
                case "wait": return Wait(Number(words[1]));
                case "until": return Until(string.Join(" ", words.Skip(1).Take(words.Count - 2)), Number(words[^1]));
                case "show": Show(); return null;
                case "quit": Application.Quit(); return null;
            }
            Console.WriteLine($"unknown command '{words[0]}'");
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
        {
            Console.WriteLine($"bad command: {e.Message}");
        }
        return null;
    }

    private static IEnumerator Wait(float seconds)
    {
        for (float end = Time.unscaledTime + seconds; Time.unscaledTime < end;) yield return null;
    }

    private static IEnumerator Hold(KeyCode key, float seconds)
    {
        Input.Press(key);
        for (var wait = Wait(seconds); wait.MoveNext();) yield return null;
        Input.Release(key);
    }

    private static IEnumerator Axis(string axis, float value, float seconds)
    {
        Input.SetAxis(axis, value);
        for (var wait = Wait(seconds); wait.MoveNext();) yield return null;
        Input.SetAxis(axis, 0f);
    }

    private static IEnumerator Until(string text, float seconds)
    {
        for (float end = Time.unscaledTime + seconds; !Seen(text);)
        {
            if (Time.unscaledTime >= end)
            {
                Console.WriteLine($"until: '{text}' was not shown within {seconds} s");
                s_exitCode = 1;
                yield break;
            }
            yield return null;
        }
    }

    private static bool Seen(string text)
    {
        lock (s_log)
        {
            int index = s_log.FindIndex(l => l.Contains(text));
            if (index >= 0) { s_log.RemoveRange(0, index + 1); return true; }
        }
        if (!UIInput.VisibleLabels().Any(l => l.text.Contains(text))) return false;
        lock (s_log) s_log.Clear();
        return true;
    }

    /// <summary>The open menus, bottom to top, then every label a player can read.</summary>
    private static void Show()
    {
        var menus = UISystem.HasInstance ? UISystem.Instance.menusStack.Reverse().Select(m => ((Component)m).name) : new string[0];
        Console.WriteLine("menus: " + string.Join(" > ", menus));
        foreach (var label in UIInput.VisibleLabels()) Console.WriteLine("  " + label);
    }

    private static void Use(string name, Func<GameObject, string> act)
    {
        string reason = act(Find(name));
        if (reason != null) Console.WriteLine($"could not: {reason}");
    }

    /// <summary>The object a player means by NAME, or the N-th active one in hierarchy order by NAME#N.</summary>
    public static GameObject Find(string name)
    {
        int mark = name.LastIndexOf('#');
        if (mark < 0 || !int.TryParse(name.Substring(mark + 1), out int n)) return UIInput.Find(name);
        var named = new HashSet<GameObject>(UIInput.FindAll(name.Substring(0, mark)));
        return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(Tree)
            .Where(go => go.activeInHierarchy && named.Contains(go)).ElementAtOrDefault(n - 1);
    }

    private static IEnumerable<GameObject> Tree(Transform t)
    {
        yield return t.gameObject;
        for (int i = 0; i < t.childCount; i++)
            foreach (var go in Tree(t.GetChild(i))) yield return go;
    }

    // ********** [ Words ]

    private static List<string> Words(string line)
    {
        var words = new List<string>();
        for (int i = 0; i < line.Length;)
        {
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            bool quoted = line[i] == '"';
            int start = quoted ? i + 1 : i;
            int end = quoted ? line.IndexOf('"', start) : line.IndexOfAny(new[] { ' ', '\t' }, start);
            if (end < 0) end = line.Length;
            words.Add(line.Substring(start, end - start));
            i = end + 1;
        }
        return words;
    }

    private static float Number(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

    private static KeyCode Key(string word) => (KeyCode)Enum.Parse(typeof(KeyCode), word, true);
}
