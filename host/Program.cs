// The start: a console program that plays the engine for the game's scripts. It builds the first
// scene, runs the frame loop in real time, builds each scene the game loads, and reads typed
// commands from standard input, one a line:
//   click NAME | tap X Y | press X Y [X2 Y2] | move X Y [X2 Y2] | release | key NAME |
//   drag NAME TO | place NAME X Y | wait SECONDS | show | quit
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
                case "move":
                    Touch(words[0], Points(words));
                    wait = 3 * Program.FrameTime;
                    break;
                case "release":
                    Release();
                    wait = 2 * Program.FrameTime;
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "drag":
                    output.WriteLine(Drag(words[1], words[2]) ? "dragged " + words[1] + " to " + words[2] : "no active " + words[1] + " or " + words[2]);
                    wait = 2 * Program.FrameTime;
                    break;
                case "show":
                    output.Write(Show());
                    break;
                case "place":
                    output.WriteLine(Place(words[1], Points(words.Skip(1).ToArray())[0]) ? "placed " + words[1] : "no active " + words[1]);
                    break;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        // The touch frames still to give, one a frame, each with whether it is over the UI, and
        // the fingers held after them.
        static readonly Queue<(UnityEngine.Touch[] touches, bool overUI)> s_touchFrames = new Queue<(UnityEngine.Touch[], bool)>();
        static Vector2[] s_fingers = new Vector2[0];
        static bool s_held;
        // The UI object the first finger pressed, and the one it is over now.
        static GameObject s_pressedUI;
        static GameObject s_overUI;

        static Vector2[] Points(string[] words)
        {
            var points = new Vector2[(words.Length - 1) / 2];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Vector2(float.Parse(words[1 + 2 * i], CultureInfo.InvariantCulture), float.Parse(words[2 + 2 * i], CultureInfo.InvariantCulture));
            }
            if (points.Length == 0)
            {
                throw new FormatException();
            }
            return points;
        }

        // A touch of one or two fingers: tap (press and release), press, or move of the held
        // fingers. The UI object under the first finger gets its pointer events, and the game
        // sees the touch as over the UI; while a full-screen panel shows on top, every touch is
        // over it.
        static void Touch(string kind, Vector2[] points)
        {
            if (kind == "move" && !s_held)
            {
                throw new ArgumentException("no held touch");
            }
            GameObject over = Pointer.Hit(points[0]);
            if (kind != "move")
            {
                s_pressedUI = over;
                Pointer.Enter(over);
                Pointer.Down(over);
            }
            else if (over != s_overUI)
            {
                Pointer.Exit(s_overUI);
                Pointer.Enter(over);
            }
            s_overUI = over;
            s_fingers = points;
            s_held = kind != "tap";
            s_touchFrames.Enqueue((Fingers(kind == "move" ? TouchPhase.Moved : TouchPhase.Began), s_pressedUI != null));
            if (kind == "tap")
            {
                Release();
            }
        }

        static void Release()
        {
            s_held = false;
            s_touchFrames.Enqueue((Fingers(TouchPhase.Ended), s_pressedUI != null));
            Pointer.Up(s_pressedUI, s_overUI);
            Pointer.Exit(s_overUI);
            s_pressedUI = s_overUI = null;
        }

        static UnityEngine.Touch[] Fingers(TouchPhase phase)
        {
            return s_fingers.Select((p, i) => new UnityEngine.Touch { phase = phase, position = p, fingerId = i }).ToArray();
        }

        // Before each frame: the next touch frame, else the held fingers staying put. A touch that
        // began over the UI is over the UI for the game, as the engine's event system tells it.
        public static void AdvanceTouches()
        {
            EventSystem.StandInPointerOverUI = s_pressedUI != null;
            if (s_touchFrames.Count > 0)
            {
                (UnityEngine.Touch[] touches, bool overUI) frame = s_touchFrames.Dequeue();
                EventSystem.StandInPointerOverUI = frame.overUI;
                Input.SetTouches(frame.touches);
            }
            else if (s_held)
            {
                Input.SetTouches(Fingers(TouchPhase.Stationary));
            }
            else
            {
                Input.SetTouches();
            }
        }

        // Presses the Button on the active object named name; of several, the one drawn on top
        // (highest canvas sorting order) gets the press, or the N-th for a name ending in #N. A
        // full-screen panel on top takes it.
        public static bool Click(string name)
        {
            Button button = name.Contains('#') ? Named(name)?.GetComponent<Button>() : UnityEngine.Object.FindObjectsOfType<Button>()
                .Where(b => b.gameObject.name == name)
                .OrderByDescending(b => b.GetComponentInParent<Canvas>() == null ? 0 : b.GetComponentInParent<Canvas>().sortingOrder)
                .FirstOrDefault(b => b.isActiveAndEnabled && b.interactable && !Pointer.Blocks(b.gameObject));
            if (button == null || !button.isActiveAndEnabled || !button.interactable || Pointer.Blocks(button.gameObject))
            {
                return false;
            }
            button.OnPointerClick(new PointerEventData(EventSystem.current));
            return true;
        }

        // Plays the engine's physics for an object: puts the active object named name (or the
        // N-th, for a name ending in #N) at a world point; contacts follow at the next fixed step.
        static bool Place(string name, Vector2 world)
        {
            GameObject go = Named(name);
            if (go == null)
            {
                return false;
            }
            go.transform.position = new Vector3(world.x, world.y, go.transform.position.z);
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

        // Drags the UI object named from onto the one named to, through the engine's drag and drop
        // handlers: begin and drag on the first, drop on the second, end on the first. A name may
        // end in #N for the N-th active object of that name, in the order show lists them.
        public static bool Drag(string from, string to)
        {
            GameObject source = Named(from), target = Named(to);
            if (source == null || target == null)
            {
                return false;
            }
            var data = new PointerEventData(EventSystem.current) { pointerEnter = target };
            source.GetComponent<IBeginDragHandler>()?.OnBeginDrag(data);
            source.GetComponent<IDragHandler>()?.OnDrag(data);
            target.GetComponent<IDropHandler>()?.OnDrop(data);
            source.GetComponent<IEndDragHandler>()?.OnEndDrag(data);
            return true;
        }

        static GameObject Named(string spec)
        {
            string[] parts = spec.Split('#');
            int index = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 1;
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)
                .SelectMany(ActiveInOrder).Where(g => g.name == parts[0]).Skip(index - 1).FirstOrDefault();
        }

        static IEnumerable<GameObject> ActiveInOrder(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                yield break;
            }
            yield return go;
            foreach (Transform child in go.transform)
            {
                foreach (GameObject descendant in ActiveInOrder(child.gameObject))
                {
                    yield return descendant;
                }
            }
        }

        // Writes the object if it or an object under it shows a text, a button, a named UI
        // picture or a picture in the world (with its world and screen positions, and its
        // opacity when see-through).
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
            if (button != null)
            {
                parts.Append(button.enabled && button.interactable ? " [button]" : " [button, off]");
            }
            Image picture = t.GetComponent<Image>();
            if (picture != null && picture.sprite != null && !string.IsNullOrEmpty(picture.sprite.name))
            {
                parts.Append(" [picture " + picture.sprite.name + "]");
            }
            SpriteRenderer sprite = t.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                parts.Append(string.Format(CultureInfo.InvariantCulture, " at ({0:0.#}, {1:0.#})", t.position.x, t.position.y));
                if (Camera.main != null)
                {
                    Vector3 screen = Camera.main.WorldToScreenPoint(t.position);
                    parts.Append(string.Format(CultureInfo.InvariantCulture, ", screen {0:0} {1:0}", screen.x, screen.y));
                }
                parts.Append(sprite.color.a < 1f ? string.Format(CultureInfo.InvariantCulture, " opacity {0:0.##}", sprite.color.a) : "");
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
