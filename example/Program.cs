// The example's host loop: loads the Preloader scene, runs frames in real time, and takes the
// player's input as typed commands (see README.md).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Lines typed on standard input, added by the reader thread and taken by the frame callback.
    /// CompleteAdding marks the end of input, so IsCompleted turns true once the last queued line
    /// has been taken.
    /// </summary>
    private static readonly BlockingCollection<string> commands = new BlockingCollection<string>();
    /// <summary>
    /// Engine time, in seconds, before which no further command runs. It is set by "wait" and
    /// starts at 0, so commands run from the first frame.
    /// </summary>
    private static double dWaitUntil;

    public static void Main()
    {
        // The thread is a background thread so that a Console.ReadLine still blocked here does not
        // keep the process alive after the frame loop has ended.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Scenes are registered first because Start loads "Preloader" by name.
        Scenes.Register();
        Engine.Start("Preloader");
        Engine.Run(() =>
        {
            // The wait check comes before TryTake, so a pending wait leaves lines queued rather
            // than dropping them. For example, "wait 2" at time 5 holds every later line until
            // Time.time reaches 7. TryTake never blocks, so a frame with no input passes straight
            // through.
            while (Time.time >= dWaitUntil && commands.TryTake(out string line))
            {
                if (!Execute(line.Trim()))
                    return false;
            }
            // Returns true while more input may come or a wait is still running. A final "wait"
            // before end of input therefore still lets its time pass before false is returned.
            return !commands.IsCompleted || Time.time < dWaitUntil;
        });
    }

    private static bool Execute(string line)
    {
        // A blank line gives an empty array, so FirstOrDefault is null and the null case does
        // nothing.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        TouchScreenKeyboard keyboard = TouchScreenKeyboard.current;
        switch (words.FirstOrDefault())
        {
            case "press" when words.Length >= 3:
                Press(words[1], words[2], words.Skip(3).ToArray());
                break;
            // "type", "done" and "cancel" apply only while the on-screen keyboard is open.
            // Otherwise their guard fails and they fall to default.
            case "type" when keyboard != null && keyboard.active:
                // Works on the trimmed line, so "type   a  b" gives "a  b" with its inner spacing
                // kept.
                keyboard.text = line.Substring(4).Trim();
                break;
            case "done" when keyboard != null && keyboard.active:
                keyboard.Finish();
                break;
            case "cancel" when keyboard != null && keyboard.active:
                keyboard.Cancel();
                break;
            case "pause":
            case "resume":
                Engine.Pause(words[0] == "pause");
                break;
            case "show":
                Show();
                break;
            case "where" when words.Length == 2:
                GameObject go = GameObject.Find(words[1]);
                Console.WriteLine(go == null ? words[1] + ": not active" : words[1] + ": position " + go.transform.localPosition + " scale " + go.transform.localScale);
                break;
            case "wait" when words.Length == 2:
                // InvariantCulture makes "0.5" parse the same under every locale. A word that is
                // not a number throws FormatException out of Execute.
                dWaitUntil = Time.time + double.Parse(words[1], CultureInfo.InvariantCulture);
                break;
            case "quit":
                return false;
            case null:
                break;
            // Commands whose guard fails also end up here, such as "where" with no name or "press"
            // with fewer than two words after it.
            default:
                Console.WriteLine("unknown or unusable now: " + line);
                break;
        }
        return true;
    }

    // As a button's click does: calls the method on the named active object; words beyond the
    // method's parameters join its last (text) argument.
    private static void Press(string objectName, string methodName, string[] args)
    {
        GameObject target = GameObject.Find(objectName);
        // A name that is not found gives an empty array, so the loop is skipped and the message
        // below is printed. Components are tried in GetComponents order, and only the first one
        // with a matching method is called.
        foreach (MonoBehaviour behaviour in target == null ? new MonoBehaviour[0] : target.GetComponents<MonoBehaviour>())
        {
            // A method matches by name if it has exactly as many parameters as there are words, or
            // if it has at least one parameter and fewer parameters than words. A parameterless
            // method therefore matches only when no words are given. Among overloads, the first
            // one reflection returns wins.
            MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == methodName && (m.GetParameters().Length == args.Length || m.GetParameters().Length > 0 && m.GetParameters().Length < args.Length));
            if (method == null)
                continue;
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // The last parameter takes every remaining word joined by spaces. For example,
                // words ["3","hi","there"] with parameters (int, string) give 3 and "hi there".
                string arg = i == parameters.Length - 1 ? string.Join(" ", args.Skip(i)) : args[i];
                // A word that cannot convert to the parameter type makes ChangeType throw.
                values[i] = Convert.ChangeType(arg, parameters[i].ParameterType, CultureInfo.InvariantCulture);
            }
            method.Invoke(behaviour, values);
            return;
        }
        Console.WriteLine("no active " + objectName + " with " + methodName + " for " + args.Length + " arguments");
    }

    private static void Show()
    {
        // With no main camera, the ?. yields null and nothing is printed after "camera at".
        Console.WriteLine("scene " + Application.loadedLevelName + ", camera at " + Camera.main?.transform.position);
        // Relies on the PopAlert layout built in Scenes, MainGroup/MainText and
        // ButtonGroup/ButtonText. Both names are left out of the loop below so each alert's text
        // is printed only once.
        foreach (PopAlert alert in UnityEngine.Object.FindObjectsOfType<PopAlert>())
            Console.WriteLine("alert: " + alert.transform.Find("MainGroup/MainText").GetComponent<Text>().text + " [" + alert.transform.Find("ButtonGroup/ButtonText").GetComponent<Text>().text + "]");
        // Disabled texts, such as a PopText still in its delay, are skipped. Line breaks become "
        // | " so each text stays on one output line.
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.name != "MainText" && t.name != "ButtonText"))
            Console.WriteLine(text.name + ": " + text.text.Replace("\n", " | "));
        GameplayManager game = GameplayManager.instance;
        if (game != null)
            Console.WriteLine("turn " + game.iTurn + ", " + game.iSecondsLeft + " s left, points " + game.iDemocracyPoints + "-" + game.iFreedomPoints
                + ", winner " + game.iWinner + ", moderator " + game.iModerator + ", map " + string.Join("", game.iMap ?? new int[0])
                + ", tank orders " + string.Join(",", game.iTankOrders ?? new int[0]) + ", votes " + string.Join(",", game.iVotes ?? new int[0])
                + ", best vote " + game.sBestVoteName);
    }
}
