// The host: does Unity's part for the game (levels, prefabs, frames) and reads a player's input from standard input.
using System;
using System.Globalization;
using System.Linq;
using Geoglyph.Game;
using Geoglyph.Session;
using Lean;
using UnityEngine;
using UnityEngine.UI;

namespace Geoglyph.Host
{
    /// <summary>
    /// Drives the game from standard input. It builds the prefabs, registers the four levels and
    /// loads the start scene, then advances the engine by one fixed frame after each command.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The fixed step in seconds; 20 steps make one second of game time.
        /// </summary>
        const float Frame = 0.05f;
        /// <summary>
        /// Numbers are parsed and printed in the invariant culture, so "2.5" always reads as two
        /// and a half.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>A command the host cannot carry out.</summary>
        class HostError : Exception
        {
            public HostError(string why) : base(why) { }
        }

        static int Main(string[] args)
        {
            string scene = "Login";
            // The loop stops at args.Length - 1, so a flag given last without a value is ignored.
            // A later flag of the same kind overrides an earlier one.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--scene")
                    scene = args[i + 1];
                else if (args[i] == "--backend")
                    SessionData.Instance.DjangoSettings.ServerAddress = args[i + 1].TrimEnd('/') + "/";
            }

            // Prefabs are built before any level is registered or loaded, because the level
            // builders read them.
            Prefabs.Create();
            Engine.RegisterLevel("Login", LoginLevel.Build);
            Engine.RegisterLevel("MainMenu", MainMenuLevel.Build);
            Engine.RegisterLevel("Lobby", LobbyLevel.Build);
            Engine.RegisterLevel("Game", GameLevel.Build);
            Engine.SetLayerName(8, "Obstacles");
            Application.LoadLevel(scene);
            // One frame is stepped after loading so the scene has run once before the first
            // command is read.
            Engine.Step(Frame);

            string line;
            // The loop ends when the engine requests quit, when input ends, or on the quit
            // command.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                // Each non-empty command is echoed with "> " before it runs, so its output follows
                // it.
                Console.WriteLine("> " + line);
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w[0] == "quit")
                    break;
                // wait steps on its own and show only reads state, so neither gets the extra
                // frame.
                bool step = w[0] != "wait" && w[0] != "show";
                try
                {
                    Run(w, line);
                }
                catch (HostError e)
                {
                    Console.WriteLine("! " + e.Message);
                    // A HostError skips the frame. Any other exception is printed with its type
                    // name, its full trace goes to standard error, and the frame is still stepped.
                    step = false;
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
                    Console.Error.WriteLine(e);
                }
                if (step)
                    Engine.Step(Frame);
            }
            // PlayerPrefs are saved before exiting, whether the loop ended by quit, by the engine
            // or by end of input.
            PlayerPrefs.Save();
            Environment.Exit(0);
            return 0;
        }

        static void Run(string[] w, string line)
        {
            switch (w[0])
            {
                case "wait":
                    // The step count is the seconds divided by the frame, rounded: wait 1 gives 20
                    // steps, while wait 0.02 gives round(0.4) = 0. The loop stops early if quit is
                    // requested.
                    for (int n = (int)Math.Round(Num(w, 1) / Frame); n > 0 && !Engine.QuitRequested; n--)
                        Engine.Step(Frame);
                    break;
                case "show":
                    Show();
                    break;
                case "tap":
                    var c = Find(w, "Button or Toggle", typeof(Button), typeof(Toggle));
                    // A button is clicked by invoking onClick; a toggle is flipped.
                    if (c is Button b)
                        b.onClick.Invoke();
                    else
                        ((Toggle)c).isOn = !((Toggle)c).isOn;
                    break;
                case "type":
                    // The line is split into at most three parts so the typed text can contain
                    // spaces. With no text, the field is set to "".
                    string[] p = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    ((InputField)Find(w, "InputField", typeof(InputField))).text = p.Length > 2 ? p[2].Trim() : "";
                    break;
                case "set":
                    c = Find(w, "Slider or Dropdown", typeof(Slider), typeof(Dropdown));
                    float v = Num(w, 2);
                    // A slider accepts any number, but a dropdown needs a whole number: set X 2
                    // selects index 2, while set X 2.5 raises a HostError.
                    if (c is Slider s)
                        s.value = v;
                    else if (v != (int)v)
                        throw new HostError("bad number " + w[2]);
                    else
                        ((Dropdown)c).value = (int)v;
                    break;
                case "gps":
                    // Accuracy defaults to 5 when no third number is given.
                    Input.location.Fix(Num(w, 1), Num(w, 2), w.Length > 3 ? Num(w, 3) : 5f);
                    break;
                case "touch":
                    // The tap count defaults to 1, and a given third number is truncated to an
                    // int.
                    LeanTouch.Tap(new Vector2(Num(w, 1), Num(w, 2)), w.Length > 3 ? (int)Num(w, 3) : 1);
                    break;
                case "drag":
                    // drag and pinch assign LeanTouch values instead of calling a method as touch
                    // does.
                    LeanTouch.DragDelta = new Vector2(Num(w, 1), Num(w, 2));
                    break;
                case "pinch":
                    LeanTouch.PinchScale = Num(w, 1);
                    break;
                default:
                    throw new HostError("unknown command " + w[0]);
            }
        }

        /// <summary>
        /// Parses word i as a float. A missing word or one that does not parse raises a HostError
        /// naming the command or the word.
        /// </summary>
        static float Num(string[] w, int i)
        {
            float f;
            if (i >= w.Length)
                throw new HostError(w[0] + ": missing argument");
            if (!float.TryParse(w[i], NumberStyles.Float, Inv, out f))
                throw new HostError("bad number " + w[i]);
            return f;
        }

        /// <summary>Every active object, in creation order.</summary>
        static GameObject[] Active() => UnityEngine.Object.FindObjectsOfType<GameObject>();

        /// <summary>
        /// Components that are not Behaviours, such as Transform, have no enabled flag and always
        /// count as on.
        /// </summary>
        static bool On(Component c) => !(c is Behaviour) || ((Behaviour)c).enabled;

        /// <summary>The first enabled component of those types on an active object named w[1] (an instance also by its prefab's name).</summary>
        static Component Find(string[] w, string what, params Type[] types)
        {
            if (w.Length < 2)
                throw new HostError(w[0] + ": missing argument");
            // An object cloned from a prefab also matches the prefab's name, since its name
            // carries the "(Clone)" suffix.
            var named = Active().Where(g => g.name == w[1] || g.name == w[1] + "(Clone)").ToList();
            if (named.Count == 0)
                throw new HostError("no active object " + w[1]);
            // Objects are searched in the order Active returns them, and each object's components
            // in order; the first enabled component of any listed type wins.
            var found = named.SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(c => On(c) && types.Any(t => t.IsInstanceOfType(c)));
            if (found == null)
                throw new HostError(w[1] + " has no " + what);
            return found;
        }

        static void Show()
        {
            // Prints the level name, then every enabled component that has readable content, then
            // one line for each player, tower, enemy or treasure.
            Console.WriteLine("level: " + Application.loadedLevelName);
            var active = Active();
            foreach (var g in active)
                foreach (var c in g.GetComponents<Component>())
                {
                    string content = On(c) ? Content(c) : null;
                    if (content != null)
                        Console.WriteLine(g.name + ": " + content.Replace("\n", " "));
                }
            foreach (var g in active)
            {
                // Positions are printed with one decimal, for example " at (12.3, -4.0)".
                string at = string.Format(Inv, " at ({0:F1}, {1:F1})", g.transform.position.x, g.transform.position.y);
                if (g.tag == "Player")
                    Console.WriteLine("Player " + g.GetComponent<Player>().nickname + at);
                else if (g.tag == "Tower")
                    Console.WriteLine("Tower " + g.name + at);
                else if (g.tag == "Enemy" || g.tag == "Treasure")
                    Console.WriteLine(g.tag + at);
            }
        }

        /// <summary>
        /// Returns the text, state or value shown for a component, or null for types with nothing
        /// to show. A dropdown whose value is outside its options gives "".
        /// </summary>
        static string Content(Component c) => c switch
        {
            Text t => t.text,
            TextMesh t => t.text,
            InputField f => f.text,
            Button => "[button]",
            Toggle t => t.isOn ? "[on]" : "[off]",
            Slider s => s.value.ToString(Inv),
            Dropdown d => d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "",
            _ => null
        };
    }
}
