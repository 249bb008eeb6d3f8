// The start: a console program that plays the engine for the game's scripts. It builds the first
// scene, runs the frame loop in real time, builds each scene the game loads, and reads typed
// commands from standard input, one a line:
//   click NAME | tap X Y | press X Y | release | key NAME | wait SECONDS | show | quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        public const float FrameTime = 1f / 60f;

        public static int Main(string[] args)
        {
            Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CityStacker");
            Start();

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            var clock = Stopwatch.StartNew();
            double next = 0;
            float waitUntil = 0f;
            while (true)
            {
                if (Time.unscaledTime >= waitUntil)
                {
                    if (lines.TryTake(out string line))
                    {
                        float wait = 0f;
                        try
                        {
                            if (!Commands.Run(line, Console.Out, out wait))
                            {
                                return 0;
                            }
                        }
                        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                        {
                            Console.WriteLine("bad command: " + line);
                        }
                        waitUntil = Time.unscaledTime + wait;
                    }
                    else if (lines.IsCompleted)
                    {
                        return 0;
                    }
                }
                Commands.AdvanceTouches();
                EngineLoop.Frame(FrameTime);
                next += FrameTime * 1000.0;
                int sleep = (int)(next - clock.Elapsed.TotalMilliseconds);
                if (sleep > 0)
                {
                    Thread.Sleep(sleep);
                }
            }
        }

        // Sets the screen, handles the scene loads and creates the first scene (PreBoot).
        public static void Start()
        {
            Screen.width = 1080;
            Screen.height = 1920;
            Screen.dpi = 320f;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            Scenes.BuildPreBoot();
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            string name = scene.path.StartsWith("Scenes/") ? scene.path.Substring("Scenes/".Length) : scene.path;
            Console.WriteLine("[scene] " + name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
            Scenes.Build(name);
        }
    }

    // The typed commands, shared by the host loop and the tests.
    public static class Commands
    {
        // Runs one command; false on quit. wait: seconds to run frames before the next command.
        public static bool Run(string line, TextWriter output, out float wait)
        {
            wait = 0f;
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            switch (words[0])
            {
                case "quit":
                    return false;
                case "wait":
                    wait = float.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                case "click":
                    output.WriteLine(Click(string.Join(" ", words.Skip(1))) ? "clicked " + words[1] : "no active button " + words[1]);
                    break;
                case "tap":
                case "press":
                    Vector2 position = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    s_touchQueue.Enqueue(new UnityEngine.Touch { phase = TouchPhase.Began, position = position });
                    s_held = words[0] == "press";
                    if (!s_held)
                    {
                        s_touchQueue.Enqueue(new UnityEngine.Touch { phase = TouchPhase.Ended, position = position });
                    }
                    s_lastTouch = position;
                    wait = 3 * Program.FrameTime;
                    break;
                case "release":
                    s_held = false;
                    s_touchQueue.Enqueue(new UnityEngine.Touch { phase = TouchPhase.Ended, position = s_lastTouch });
                    wait = 2 * Program.FrameTime;
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "show":
                    output.Write(Show());
                    break;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        static readonly Queue<UnityEngine.Touch> s_touchQueue = new Queue<UnityEngine.Touch>();
        static Vector2 s_lastTouch;
        static bool s_held;

        // Before each frame: a touch begins for one frame, then is held (press) or ends (tap).
        public static void AdvanceTouches()
        {
            if (s_touchQueue.Count > 0)
            {
                Input.SetTouches(s_touchQueue.Dequeue());
            }
            else if (s_held)
            {
                Input.SetTouches(new UnityEngine.Touch { phase = TouchPhase.Stationary, position = s_lastTouch });
            }
            else
            {
                Input.SetTouches();
            }
        }

        // Presses the Button on the active object named name; of several, the one drawn on top
        // (highest canvas sorting order) gets the press.
        public static bool Click(string name)
        {
            Button button = UnityEngine.Object.FindObjectsOfType<Button>()
                .Where(b => b.gameObject.name == name && b.isActiveAndEnabled && b.interactable)
                .OrderByDescending(b => b.GetComponentInParent<Canvas>() == null ? 0 : b.GetComponentInParent<Canvas>().sortingOrder)
                .FirstOrDefault();
            if (button == null)
            {
                return false;
            }
            button.OnPointerClick(new PointerEventData(EventSystem.current));
            return true;
        }

        // Each active panel and object with its active Texts and Buttons.
        public static string Show()
        {
            var text = new StringBuilder();
            foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
            {
                Describe(root.transform, 0, text);
            }
            return text.ToString();
        }

        // Writes the object if it or an object under it shows a text or a button.
        static void Describe(Transform t, int depth, StringBuilder text)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            var parts = new StringBuilder();
            Text label = t.GetComponent<Text>();
            if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
            {
                parts.Append(" \"" + label.text.Replace("\n", " ") + "\"");
            }
            Button button = t.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                parts.Append(button.interactable ? " [button]" : " [button, off]");
            }
            var children = new StringBuilder();
            foreach (Transform child in t)
            {
                Describe(child, depth + 1, children);
            }
            if (parts.Length > 0 || children.Length > 0)
            {
                text.Append(new string(' ', depth * 2)).Append(t.gameObject.name).Append(parts).AppendLine();
                text.Append(children);
            }
        }
    }
}
