/*
 * Runs the game from a console: reads two environment settings, boots the scenes, then loops
 * reading one command per line and passing it to Commands.Execute. Commands turns a line into an
 * action. A click finds an active MonoBehaviour by type name and calls one of its public methods
 * through reflection, converting the argument to that method's parameter type; axis, stick and
 * wait go to Host. Show builds a text picture of the screen from the GameManager, the menu
 * manager, the visible labels and the sounds played. After each command, any new Host errors and
 * messages go to standard error, so standard output carries only command results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game as the engine would and reads typed commands, one a line, until quit or the end
/// of input. GAME_SAVE_FOLDER points the save file elsewhere, GAME_SEED makes the random numbers
/// repeat; --demo and --touch build the menu as the demo and the touch-screen builds would.
/// </summary>
public static class Program
{
    /// <summary>
    /// Returns 0 however the loop ends: a quit command, the end of input or Host.QuitRequested
    /// becoming true.
    /// </summary>
    public static int Main(string[] args)
    {
        string folder = Environment.GetEnvironmentVariable("GAME_SAVE_FOLDER");
        if (!string.IsNullOrEmpty(folder))
        {
            // Set before Boot, which is the first call here that builds any scene.
            Host.SaveFolder = folder;
        }
        // A missing or non-numeric value fails TryParse, and the seed is then left as it is.
        if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SEED"), out int seed))
        {
            Host.Seed(seed);
        }
        // The two flags are matched anywhere among the arguments; any other argument is ignored.
        Scenes.Boot(args.Contains("--demo"), args.Contains("--touch"));
        Console.WriteLine(Commands.Show());
        // These count the Host errors and messages already written. The lists keep growing across
        // commands, so each entry is printed exactly once.
        int errorsShown = 0, messagesShown = 0;
        string line;
        // QuitRequested is checked before each read, so a quit raised while a command runs stops
        // the loop without reading another line.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string output = Commands.Execute(line);
            for (; errorsShown < Host.Errors.Count; errorsShown++)
            {
                Console.Error.WriteLine(Host.Errors[errorsShown]);
            }
            for (; messagesShown < Host.Messages.Count; messagesShown++)
            {
                Console.Error.WriteLine(Host.Messages[messagesShown]);
            }
            // Null from Execute means quit. The break comes after the flush above, so errors and
            // messages from the last command still appear.
            if (output == null)
            {
                break;
            }
            // Commands that only change state return an empty string and print nothing.
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
        return 0;
    }
}

/// <summary>
/// The typed commands: click, axis, stick, wait, show and quit.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Numbers parse with the invariant culture, so 0.5 reads the same whatever the machine's
    /// locale.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>Runs one command line; gives what to print, or null to stop.</summary>
    public static string Execute(string line)
    {
        // Empty entries are dropped, so repeated spaces between words never yield empty arguments.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines, and lines whose first word begins with #, are treated as comments and print
        // nothing.
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return "";
        }
        try
        {
            switch (words[0])
            {
                case "click":
                    // Everything after the target is rejoined with single spaces into one
                    // argument, so "click X.Y Model 3" passes "Model 3". With no words after the
                    // target, null selects a method with no parameters.
                    return Click(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
                case "axis":
                    // The axis name may contain spaces: every word between the first and the last
                    // forms the name, and the last word is the value. So "axis Mouse X 0.5" sets
                    // "Mouse X" to 0.5.
                    Host.SetAxis(string.Join(" ", words.Skip(1).Take(words.Length - 2)), float.Parse(words[^1], Invariant));
                    return "";
                case "stick":
                    // Takes the stick index, then the x and y deflection, each parsed as a number.
                    Host.Deflect(GameManager.joystick[int.Parse(words[1], Invariant)], float.Parse(words[2], Invariant), float.Parse(words[3], Invariant));
                    return "";
                case "wait":
                    Host.Run(float.Parse(words[1], Invariant));
                    return "";
                case "show":
                    return Show();
                case "quit":
                    return null;
            }
        }
        catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException || exception is InvalidOperationException)
        {
            // A missing word, an unparsable number or a First with no match echoes the line behind
            // a question mark instead of ending the session.
            return "? " + line;
        }
        // Reached only for an unknown first word, since every known case returns.
        return "? commands: click <Component>.<Method> [argument], axis <name> <value>, stick <0|1> <x> <y>, wait <seconds>, show, quit";
    }

    /// <summary>What a UI button does: calls a public method on the active component of that type.</summary>
    public static string Click(string target, string argument)
    {
        // The target is written Component.Method. Without a dot, parts[1] throws
        // IndexOutOfRangeException, which Execute reports as "? line".
        string[] parts = target.Split('.');
        // Only the short type name is compared. If several active objects share that type, the
        // first one returned wins, and with sort mode None that order is unspecified.
        MonoBehaviour component = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).FirstOrDefault(c => c.GetType().Name == parts[0]);
        if (component == null)
        {
            return "? no active " + parts[0];
        }
        // Overloads are told apart only by parameter count: zero without an argument, one with it.
        // The first public instance method matching both name and count is used.
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == (argument == null ? 0 : 1));
        if (method == null)
        {
            return "? no " + target + (argument == null ? "()" : "(argument)");
        }
        // The text argument is converted to the type of the chosen method's single parameter
        // before the call.
        object[] arguments = argument == null ? new object[0] : new[] { Argument(method.GetParameters()[0].ParameterType, argument) };
        try
        {
            method.Invoke(component, arguments);
        }
        catch (TargetInvocationException exception)
        {
            // An exception thrown inside the called method arrives wrapped. Its inner exception is
            // returned as output, so a failing handler does not end the session.
            return "error: " + exception.InnerException;
        }
        return "";
    }

    /// <summary>
    /// Converts command text to an int, float, bool or GameObject. Any other parameter type
    /// receives the raw string; bool.Parse accepts true or false in any letter case.
    /// </summary>
    private static object Argument(Type type, string text)
    {
        if (type == typeof(int))
        {
            return int.Parse(text, Invariant);
        }
        if (type == typeof(float))
        {
            return float.Parse(text, Invariant);
        }
        if (type == typeof(bool))
        {
            return bool.Parse(text);
        }
        // A GameObject argument is looked up by name among active transforms. If nothing
        // qualifies, First throws InvalidOperationException, and Execute answers with "?".
        if (type == typeof(GameObject))
        {
            // The UI sends no click to a button that is not interactable, so such an object is passed over.
            return Active<Transform>().First(t => t.name == text && (!t.TryGetComponent(out Button button) || button.interactable)).gameObject;
        }
        return text;
    }

    /// <summary>
    /// Every active object of the type, in no set order.
    /// </summary>
    private static IEnumerable<T> Active<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    }

    /// <summary>What a screen would show: open panels, texts, settings, the player and the sounds played since the last show.</summary>
    public static string Show()
    {
        StringBuilder screen = new StringBuilder();
        GameManager manager = GameManager.instance;
        // Build index 0 is shown as the menu and every other index as the level, matching the two
        // scenes that Scenes.Boot registers.
        int scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
        screen.Append("scene: ").Append(scene == 0 ? "menu" : "level");
        // Game time appears only in scene 1, and only when the manager and its scene data both
        // exist. Unity's bool conversion also treats destroyed objects as missing.
        if (scene == 1 && manager && manager.sceneData)
        {
            screen.Append(", game time ").Append(manager.sceneData.gameTime.ToString("F1", Invariant)).Append(" s");
        }
        if (manager && manager.pause)
        {
            screen.Append(", paused");
        }
        screen.AppendLine();

        // Panels are listed in this order: the active children of the manager's screen-space
        // canvas, then the active sub-panels of the Game panel except Gameplay Text, then the
        // active panels of the menu.
        List<string> panels = new List<string>();
        if (manager && manager.canvasScreenSpace.gameObject.activeSelf)
        {
            foreach (Transform panel in Children(manager.canvasScreenSpace.transform))
            {
                if (panel.gameObject.activeSelf)
                {
                    panels.Add(panel.name);
                    panels.AddRange(panel == GameManager.userInterfaceData.game.transform
                        ? Children(panel).Where(p => p.gameObject.activeSelf && p.name != "Gameplay Text").Select(p => p.name)
                        : Enumerable.Empty<string>());
                }
            }
        }
        UserInterfaceManager menu = UnityEngine.Object.FindAnyObjectByType<UserInterfaceManager>();
        if (menu)
        {
            // The menu's first child holds its panels, which is where Scenes.BuildMenu puts the
            // Panels node.
            panels.AddRange(Children(menu.transform.GetChild(0)).Where(p => p.gameObject.activeSelf).Select(p => p.name));
        }
        screen.Append("panels: ").AppendLine(string.Join(", ", panels));

        // Every enabled label with text is listed as parent/name, so the main menu's start button
        // shows as "Start/Label: Start".
        foreach (TextMeshProUGUI text in Active<TextMeshProUGUI>())
        {
            if (text.enabled && text.text.Length > 0)
            {
                screen.Append("  ").Append(text.transform.parent.name).Append('/').Append(text.name).Append(": ").AppendLine(text.text);
            }
        }
        if (menu)
        {
            // Choice groups show the options whose first child, the checkmark, is active. Toggles
            // are read through the first child of their first child, the Box and then its Check.
            screen.Append("settings: quality ").Append(Checked(menu.quality))
                .Append(", predator gender ").Append(Checked(menu.predatorGenderPreference))
                .Append(", student predators ").Append(menu.studentPredators.GetChild(0).GetChild(0).gameObject.activeSelf ? "on" : "off")
                .Append(", any-gender students ").Append(menu.anyGenderPredator.GetChild(0).GetChild(0).gameObject.activeSelf ? "on" : "off")
                .Append(", nightmare ").AppendLine(menu.nightmare.GetChild(0).GetChild(0).gameObject.activeSelf ? "on" : "off");
        }
        // The sensitivity line appears only while the paused panel is active.
        if (manager && GameManager.userInterfaceData.gamePaused.activeSelf)
        {
            screen.Append("sensitivity: ").AppendLine(GameManager.userInterfaceData.lookSensitivity.value.ToString(Invariant));
        }

        // The player and inventory lines appear only when the manager has a person assigned for
        // its interface.
        Person player = manager ? manager.personUserInterface : null;
        if (player)
        {
            Vector3 position = player.transform.position;
            screen.Append("player: ").Append(player.name).Append(", ").Append(player.state)
                .Append(" at (").Append(string.Join(", ", new[] { position.x, position.y, position.z }.Select(v => v.ToString("F1", Invariant))))
                .Append("), facing ").Append(Mathf.RoundToInt(player.transform.eulerAngles.y)).Append('°')
                .Append(player.IsCrouchActive ? ", crouching" : "").Append(player.IsRunning ? ", running" : "").AppendLine();
            screen.Append("inventory: ");
            // The selected slot is bracketed and empty slots show a dash, as in "[0: Exit Key] 1:
            // - ".
            for (int slot = 0; slot < player.inventory.Length; slot++)
            {
                screen.Append(slot == player.inventorySelection ? "[" : " ").Append(slot).Append(": ")
                    .Append(player.inventory[slot] ? player.inventory[slot].name : "-").Append(slot == player.inventorySelection ? "]" : " ");
            }
            screen.AppendLine();
            if (manager.touchDisplay)
            {
                // Null touch buttons are skipped. A button whose red channel is below 0.99 is
                // marked lit.
                screen.Append("touch: ").AppendLine(string.Join(", ", GameManager.userInterfaceData.touchButton.Where(b => b).Select(b => b.name + (b.color.r < 0.99f ? " (lit)" : ""))));
            }
        }

        List<PlayedSound> sounds = Host.TakeSounds();
        screen.Append("sounds:");
        // Plays with the same clip, source, volume and range collapse into one line. Three
        // identical plays show once, followed by " x3".
        foreach (IGrouping<string, PlayedSound> group in sounds.GroupBy(s => s.Clip + " from " + s.Source + " (volume " + s.Volume.ToString("0.####", Invariant) + ", range " + s.MaxDistance.ToString("0.#", Invariant) + ")"))
        {
            screen.AppendLine().Append("  ").Append(group.Key).Append(group.Count() > 1 ? " x" + group.Count() : "");
        }
        return screen.ToString();
    }

    /// <summary>
    /// Yields the direct children lazily, in index order.
    /// </summary>
    private static IEnumerable<Transform> Children(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            yield return parent.GetChild(i);
        }
    }

    /// <summary>
    /// Joins with "/" the names of the choices whose first child, the checkmark, is active. With
    /// none checked it gives an empty string; with Low and High checked it gives "Low/High".
    /// </summary>
    private static string Checked(Transform choices)
    {
        return string.Join("/", Children(choices).Where(c => c.GetChild(0).gameObject.activeSelf).Select(c => c.name));
    }
}
