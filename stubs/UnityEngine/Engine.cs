// Stand-in for Unity's player loop (callbacks, coroutines) plus the host's text console that replaces mouse and keyboard.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs a frame loop like Unity's player loop and drives it from text lines instead of mouse
    /// and keyboard. Run starts a background thread that queues input lines and wakes every active
    /// behaviour. Then, in frames of about 16 ms, it calls due Start methods, executes queued
    /// console lines, calls Update and steps coroutines. Callbacks are found by name through
    /// reflection, cached per type, and their exceptions are written to the output instead of
    /// thrown. A line goes once to a handler set by RequestLine; otherwise it runs as a command
    /// such as send, type, show or wait, which finds objects by slash-separated paths and converts
    /// words to parameters.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal bool endOfFrame;
        internal float resumeAt;
        internal Coroutine waitFor;
        internal int lastFrame;
    }

    // Host side (not Unity's): settings, the player loop and the console.
    public static class Engine
    {
        public static string PersistentDataPath;
        public static SystemLanguage SystemLanguage = LanguageOf(Environment.GetEnvironmentVariable("LANG"));

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool running;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static Vector3 mousePosition;

        private static TextWriter output = Console.Out;
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private static readonly Dictionary<string, MethodInfo> callbacks = new Dictionary<string, MethodInfo>();
        private static Action<string> lineHandler;
        private static int frame;
        private static int holdFrames;
        private static float holdUntil;
        private static bool quit;

        private class ConsoleError : Exception
        {
            public ConsoleError(string message) : base(message)
            {
            }
        }

        public static void RequestLine(Action<string> handler)
        {
            lineHandler = handler;
        }

        public static int Run(TextReader input, TextWriter output)
        {
            Engine.output = output;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    lines.Enqueue(line);
                lines.Enqueue(null);
            });
            reader.IsBackground = true;
            reader.Start();

            running = true;
            foreach (GameObject go in objects.ToArray())
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                    if (go.activeInHierarchy && !mb.awoken)
                        Awaken(mb);

            while (!quit)
            {
                long frameStart = clock.ElapsedMilliseconds;
                while (pendingStart.Any(m => m.gameObject.activeInHierarchy))
                {
                    MonoBehaviour mb = pendingStart.First(m => m.gameObject.activeInHierarchy);
                    pendingStart.Remove(mb);
                    mb.started = true;
                    Call(mb, "Start");
                }
                RunCommands();
                if (quit)
                    break;
                foreach (GameObject go in objects.ToArray())
                    foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.started && go.activeInHierarchy && !go.destroyed)
                            Call(mb, "Update");
                foreach (Coroutine c in coroutines.ToArray())
                    if (!c.done && !c.endOfFrame && c.lastFrame != frame && Time.realtimeSinceStartup >= c.resumeAt && (c.waitFor == null || c.waitFor.done))
                        Step(c);
                foreach (Coroutine c in coroutines.ToArray())
                    if (!c.done && c.endOfFrame)
                    {
                        c.endOfFrame = false;
                        Step(c);
                    }
                coroutines.RemoveAll(c => c.done);
                frame++;
                if (holdFrames > 0)
                    holdFrames--;
                int rest = 16 - (int)(clock.ElapsedMilliseconds - frameStart);
                if (rest > 0)
                    Thread.Sleep(rest);
            }

            foreach (GameObject go in objects.ToArray())
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                    if (mb.awoken)
                        Call(mb, "OnApplicationQuit");
            output.Flush();
            return 0;
        }

        private static SystemLanguage LanguageOf(string lang)
        {
            switch ((lang ?? "").Length < 2 ? "" : lang.Substring(0, 2))
            {
                case "it": return SystemLanguage.Italian;
                case "en": return SystemLanguage.English;
                case "fr": return SystemLanguage.French;
                case "de": return SystemLanguage.German;
                case "es": return SystemLanguage.Spanish;
                default: return SystemLanguage.Unknown;
            }
        }

        internal static void Write(string text)
        {
            lock (lines)
            {
                output.WriteLine(text);
                output.Flush();
            }
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            string first = (e.StackTrace ?? "").Split('\n')[0].Trim();
            Write("Exception: " + e.GetType().FullName + ": " + e.Message + (first.Length > 0 ? "\n  " + first : ""));
        }

        // Instance methods of that name, public or private, declared by the type or its bases (most derived first).
        internal static IEnumerable<MethodInfo> FindMethods(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name)
                        yield return m;
        }

        // ---- player loop ----

        private static void Call(MonoBehaviour mb, string name)
        {
            string key = mb.GetType().FullName + "." + name;
            MethodInfo m;
            if (!callbacks.TryGetValue(key, out m))
                callbacks[key] = m = FindMethods(mb.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null)
                return;
            try
            {
                m.Invoke(mb, null);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        // First activation runs Awake, every activation OnEnable; Start is due before the next Update.
        internal static void Awaken(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            Call(mb, "OnEnable");
            if (!mb.started && !pendingStart.Contains(mb))
                pendingStart.Add(mb);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (active)
                    Awaken(c);
                else if (mb != null && mb.awoken)
                {
                    Call(mb, "OnDisable");
                    foreach (Coroutine co in coroutines)
                        if (co.owner == mb)
                            co.done = true;
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    ActivationChanged(child.gameObject, active);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.methodName = methodName;
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == owner && c.methodName == methodName)
                    c.done = true;
        }

        // Runs the coroutine up to its next yield that waits.
        private static void Step(Coroutine c)
        {
            c.lastFrame = frame;
            c.waitFor = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool alive;
                try
                {
                    alive = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done)
                    return;
                if (!alive)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                // A WaitForSeconds delay is counted against Time.realtimeSinceStartup, not scaled
                // game time as in Unity, so a time scale does not stretch or pause it here.
                if (y is Coroutine)
                    c.waitFor = (Coroutine)y;
                else if (y is WaitForSeconds)
                    c.resumeAt = Time.realtimeSinceStartup + ((WaitForSeconds)y).seconds;
                else if (y is WaitForEndOfFrame)
                    c.endOfFrame = true;
                return;
            }
        }

        // ---- console ----

        private static void RunCommands()
        {
            string line;
            while (holdFrames == 0 && Time.realtimeSinceStartup >= holdUntil && lines.TryDequeue(out line))
            {
                if (line == null)
                {
                    quit = true;
                    return;
                }
                Action<string> handler = lineHandler;
                lineHandler = null;
                try
                {
                    if (handler != null)
                        handler(line);
                    else
                        Execute(Split(line));
                }
                catch (ConsoleError e)
                {
                    Write("error: " + e.Message);
                }
                catch (Exception e)
                {
                    LogException(e);
                }
                if (quit)
                    return;
            }
        }

        // Words split at spaces; double quotes group words (and give "" an empty argument).
        private static List<string> Split(string line)
        {
            List<string> args = new List<string>();
            string word = null;
            bool quoted = false;
            foreach (char ch in line)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                    word = word ?? "";
                }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (word != null)
                        args.Add(word);
                    word = null;
                }
                else
                    word = (word ?? "") + ch;
            }
            if (word != null)
                args.Add(word);
            return args;
        }

        private static void Execute(List<string> args)
        {
            if (args.Count == 0)
                return;
            switch (args[0])
            {
                case "send":
                    Send(Lookup(Arg(args, 1)), Arg(args, 2), args.Skip(3).ToList());
                    break;
                case "type":
                    Get<UI.InputField>(Arg(args, 1)).text = string.Join(" ", args.Skip(2));
                    break;
                case "toggle":
                    Get<UI.Toggle>(Arg(args, 1)).isOn = Arg(args, 2) == "on";
                    break;
                case "select":
                    Get<UI.Dropdown>(Arg(args, 1)).value = (int)Number(Arg(args, 2));
                    break;
                case "mouse":
                    mousePosition = new Vector3(Number(Arg(args, 1)), Number(Arg(args, 2)), 0);
                    break;
                case "wait":
                    holdUntil = Time.realtimeSinceStartup + Number(Arg(args, 1));
                    break;
                case "frames":
                    holdFrames = (int)Number(Arg(args, 1));
                    break;
                case "show":
                    Show(Arg(args, 1));
                    break;
                case "quit":
                    quit = true;
                    break;
                default:
                    throw new ConsoleError("unknown command " + args[0]);
            }
        }

        private static string Arg(List<string> args, int i)
        {
            if (i >= args.Count)
                throw new ConsoleError(args[0] + ": missing argument");
            return args[i];
        }

        private static float Number(string s)
        {
            float f;
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                throw new ConsoleError("not a number: " + s);
            return f;
        }

        // The console names inactive objects too: an exact path first, else the first match in creation order.
        private static GameObject Lookup(string name)
        {
            List<GameObject> found = FindAll(name).ToList();
            GameObject go = found.FirstOrDefault(g => PathOf(g) == name.TrimStart('/')) ?? found.FirstOrDefault();
            if (go == null)
                throw new ConsoleError("no object " + name);
            return go;
        }

        private static T Get<T>(string name) where T : Component
        {
            T c = Lookup(name).GetComponent<T>();
            if (c == null)
                throw new ConsoleError(name + " has no " + typeof(T).Name);
            return c;
        }

        private static string PathOf(GameObject go)
        {
            Transform p = go.transform.parent;
            return p == null ? go.name : PathOf(p.gameObject) + "/" + go.name;
        }

        // Objects whose name, and the names of their parents, match the path (a leading "/" anchors it at a root).
        internal static IEnumerable<GameObject> FindAll(string path)
        {
            string[] parts = path.TrimStart('/').Split('/');
            foreach (GameObject go in objects.ToArray())
            {
                Transform t = go.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.gameObject.name == parts[i])
                {
                    t = t.parent;
                    i--;
                }
                if (i < 0 && (!path.StartsWith("/") || t == null))
                    yield return go;
            }
        }

        // As a button's onClick: the method on every component (and the object itself) that fits the arguments.
        private static void Send(GameObject go, string method, List<string> args)
        {
            bool found = false;
            bool called = false;
            foreach (object target in go.components.Cast<object>().Concat(new object[] { go }).ToArray())
            {
                List<MethodInfo> methods = FindMethods(target.GetType(), method).OrderBy(m => m.GetParameters().Length == args.Count ? 0 : 1).ToList();
                found |= methods.Count > 0;
                foreach (MethodInfo m in methods)
                {
                    object[] values = Arguments(m.GetParameters(), args);
                    if (values == null)
                        continue;
                    object result = m.Invoke(target, values);
                    // Unlike a Unity button's onClick, which only calls the method and drops an
                    // IEnumerator it returns, send runs such a result as a coroutine of the
                    // component, so the method's body executes up to its first waiting yield at
                    // once.
                    if (result is IEnumerator && target is MonoBehaviour)
                        StartCoroutine((MonoBehaviour)target, (IEnumerator)result, null);
                    called = true;
                    break;
                }
            }
            if (!found)
                throw new ConsoleError("no method " + method + " on " + go.name);
            if (!called)
                throw new ConsoleError("no " + method + " on " + go.name + " takes " + args.Count + " argument(s)");
        }

        // The arguments converted to the parameters, or null when they do not fit.
        private static object[] Arguments(ParameterInfo[] ps, List<string> args)
        {
            object[] values = new object[ps.Length];
            bool last = ps.Length > 0;
            Type lastType = last ? ps[ps.Length - 1].ParameterType : null;
            bool isParams = last && ps[ps.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
            if (args.Count > ps.Length && lastType != typeof(string) && !isParams)
                return null;
            for (int i = 0; i < ps.Length; i++)
            {
                Type t = ps[i].ParameterType;
                if (i == ps.Length - 1 && isParams)
                    values[i] = args.Skip(i).ToArray();
                else if (i >= args.Count)
                    values[i] = ps[i].IsOptional ? ps[i].DefaultValue
                        : t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
                else if (i == ps.Length - 1 && t == typeof(string))
                    values[i] = string.Join(" ", args.Skip(i));
                else if (t == typeof(string))
                    values[i] = args[i];
                else if (t == typeof(GameObject))
                    values[i] = Lookup(args[i]);
                else if (typeof(Component).IsAssignableFrom(t))
                    values[i] = Lookup(args[i]).GetComponent(t);
                else if ((values[i] = Value(args[i], t)) == null)
                    return null;
            }
            return values;
        }

        // int, float, double or bool from the console's text (a decimal point); null when it does not parse.
        private static object Value(string s, Type t)
        {
            int i;
            double d;
            bool b;
            if (t == typeof(int) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                return i;
            if ((t == typeof(float) || t == typeof(double)) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return Convert.ChangeType(d, t);
            if (t == typeof(bool) && bool.TryParse(s, out b))
                return b;
            return null;
        }

        private static void Show(string name)
        {
            GameObject go = Lookup(name);
            List<string> shown = new List<string>();
            shown.Add(name + " active=" + Format(go.activeSelf) + " inHierarchy=" + Format(go.activeInHierarchy));
            foreach (UI.Text c in go.components.OfType<UI.Text>())
            {
                shown.Add("Text.text = " + Format(c.text));
                shown.Add("Text.color = " + (Color32)c.color);
            }
            foreach (UI.InputField c in go.components.OfType<UI.InputField>())
                shown.Add("InputField.text = " + Format(c.text));
            foreach (UI.Toggle c in go.components.OfType<UI.Toggle>())
                shown.Add("Toggle.isOn = " + Format(c.isOn));
            foreach (UI.Dropdown c in go.components.OfType<UI.Dropdown>())
            {
                shown.Add("Dropdown.value = " + c.value);
                shown.Add("Dropdown.options = " + Format(c.options.Select(o => o.text)));
            }
            foreach (UI.Image c in go.components.OfType<UI.Image>())
            {
                shown.Add("Image.sprite = " + Format(c.sprite));
                shown.Add("Image.fillAmount = " + Format(c.fillAmount));
            }
            foreach (UI.Button c in go.components.OfType<UI.Button>())
                shown.Add("Button.interactable = " + Format(c.interactable));
            shown.Add("Transform.position = " + go.transform.position);
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>())
                for (Type t = mb.GetType(); t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                {
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
                    foreach (FieldInfo f in t.GetFields(flags))
                        shown.Add(mb.GetType().Name + "." + f.Name + " = " + Format(f.GetValue(mb)));
                    foreach (PropertyInfo p in t.GetProperties(flags))
                        if (p.CanRead && p.GetIndexParameters().Length == 0)
                        {
                            string value;
                            try
                            {
                                value = Format(p.GetValue(mb, null));
                            }
                            catch (Exception e)
                            {
                                value = "error: " + (e.InnerException ?? e).GetType().Name;
                            }
                            shown.Add(mb.GetType().Name + "." + p.Name + " = " + value);
                        }
                }
            Write(string.Join("\n", shown));
        }

        private static string Format(object v)
        {
            if (v is Object)
                return (Object)v == null ? "null" : ((Object)v).name;
            if (v == null)
                return "null";
            if (v is bool)
                return (bool)v ? "true" : "false";
            if (v is string)
                return ((string)v).Replace("\r", "\\r").Replace("\n", "\\n");
            if (v is IDictionary)
            {
                IDictionary d = (IDictionary)v;
                return "[" + string.Join(", ", d.Keys.Cast<object>().Select(k => Format(k) + "=" + Format(d[k]))) + "]";
            }
            if (v is IEnumerable)
                return "[" + string.Join(", ", ((IEnumerable)v).Cast<object>().Select(Format)) + "]";
            if (v is IFormattable)
                return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
            return Format(v.ToString());
        }
    }
}
