// The device itself, as the launcher and the tests drive it: the app's main thread with its main
// loop, the app's data folder, the screen's touch and the printed output.
//
//   Phone.Start<MainApplication, MainActivity>(home)  starts the app as Android does, on a new main
//       thread: HOME is the app's data folder (a fresh temp folder when home is null; Personal, the
//       folder the app keeps its files in, is HOME/Documents), the application is created through
//       its (IntPtr, JniHandleOwnership) constructor and OnCreate is called, then the activity is
//       created and taken through OnCreate(null), OnStart and OnResume. Returns once it is resumed.
//   Phone.Quit()                 ends the app: the main loop stops and the activity is forgotten.
//       What the app still had going (queued or delayed posts, timers, tasks posting back) is
//       dropped, as with its process: each post goes to the loop of the app it comes from.
//   Phone.WaitForExit()          blocks until the main loop has stopped (quit or crash).
//   Phone.Run(...)               runs code (an action, a function, an async function) on the main
//       thread; the returned task ends with it.
//   Phone.WaitFor(cond, s)       true once cond (run on the main thread) holds, false after s seconds.
//   Phone.Page                   the page on screen; Phone.Find<T>(name) an element of it by x:Name.
//   Phone.Element(name) / Look()  an element of what the page shows by its name as the launcher
//       takes it (NAME:N for a name that stands more than once); all of it printed with bounds.
//   Phone.Type(view, text)       the keyboard: the text goes into the entry.
//   Phone.Tap / Press / Release / Hold   touch a view (or a named element of the page on screen):
//       a view whose type has a renderer exported by the app gets the touch through that renderer
//       (DispatchTouchEvent with Down, then Up), any other view's TapGestureRecognizers fire on Up.
//       Only a visible, enabled, not input-transparent view of the page on screen can be touched.
//   Phone.Back()                 the back key.
//   Phone.Answers                answers for the next alerts (true = accept); empty means cancel.
//   Phone.Output / Printed(text) the lines printed on standard output since Start.
//   Phone.Crash                  the exception that killed the app, if one did.
// An exception that nothing catches on the main thread goes to
// AndroidEnvironment.UnhandledExceptionRaiser; unhandled there, it ends the app as on a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

namespace Android
{
    public static class Phone
    {
        static MainLoop s_Loop;
        /// <summary>The loop of the app whose work this is: it flows from the main thread into the app's tasks and timers.</summary>
        static readonly AsyncLocal<MainLoop> s_Own = new AsyncLocal<MainLoop>();
        static Recorder s_Recorder;
        static Activity s_Activity;
        static readonly List<string> s_Output = new List<string>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> s_Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly HashSet<VisualElement> s_Pressed = new HashSet<VisualElement>();

        public static readonly ConcurrentQueue<bool> Answers = new ConcurrentQueue<bool>();

        public static string Home { get; private set; }
        public static Exception Crash { get; private set; }
        public static bool Running => s_Loop?.Running == true;
        public static Xamarin.Forms.Page Page => FormsAppCompatActivity.Shown;

        public static string[] Output
        {
            get { lock (s_Output) return s_Output.ToArray(); }
        }

        public static bool Printed(string text)
        {
            return Output.Any(line => line.Contains(text));
        }

        internal static bool OnMainThread => s_Loop?.Thread == Thread.CurrentThread;

        public static void Start<TApplication, TActivity>(string home = null) where TApplication : Application where TActivity : Activity, new()
        {
            Quit();
            if (s_Recorder == null)
                Console.SetOut(s_Recorder = new Recorder(Console.Out));
            lock (s_Output) s_Output.Clear();
            Crash = null;
            while (Answers.TryDequeue(out _)) { }
            Home = home ?? Directory.CreateTempSubdirectory("phone").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            var started = new TaskCompletionSource<bool>();
            new MainLoop(() =>
            {
                var application = (Application)Activator.CreateInstance(typeof(TApplication), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                s_Activity = new TActivity();
                s_Activity.Launch(application);
                started.SetResult(true);
            });
            Task.WaitAny(started.Task, Task.Run(WaitForExit));
            if (!started.Task.IsCompleted)
                throw new Exception("the app died on start", Crash);
        }

        public static void Quit()
        {
            var loop = s_Loop;
            if (loop == null)
                return;
            loop.Stop();
            if (!OnMainThread)
                loop.Thread.Join();
            (s_Activity as FormsAppCompatActivity)?.Unsubscribe();
            s_Pressed.Clear();
        }

        public static void WaitForExit()
        {
            s_Loop?.Thread.Join();
        }

        /// <summary>Queues the action on the main loop of the app it comes from, after delay milliseconds: a quit app's work is dropped, as its process is gone.</summary>
        internal static void Post(Action action, int delay = 0)
        {
            (s_Own.Value ?? s_Loop)?.Post(action, delay);
        }

        public static Task Run(Action action)
        {
            return Run(() => { action(); return true; });
        }

        public static async Task Run(Func<Task> func)
        {
            await await Run<Task>(func);
        }

        public static Task<T> Run<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!Running)
                done.SetException(new InvalidOperationException("the app is not running", Crash));
            else
                Post(() =>
                {
                    try
                    {
                        done.SetResult(func());
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                });
            return done.Task;
        }

        public static async Task<bool> WaitFor(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await Run(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                await Task.Delay(20);
            }
            return true;
        }

        public static T Find<T>(string name) where T : class
        {
            return Page?.FindByName(name) as T ?? throw new ArgumentException("no " + name + " on " + Page?.GetType().Name);
        }

        /// <summary>
        /// What the page on screen shows, in layout order: each visible element that shows a text or an
        /// image, or can be touched, with its name: the field that holds it in the nearest view of the
        /// app's own around it (the page's x:Names are its fields too), else its type; a name that stands
        /// more than once is NAME:N, the N-th of them. Run on the main thread.
        /// </summary>
        static List<(string Name, VisualElement View)> Screen()
        {
            var shown = new List<(string Name, VisualElement View)>();
            if (Page != null)
                Collect(Page, shown);
            foreach (var same in shown.ToArray().GroupBy(e => e.Name).Where(g => g.Count() > 1))
            {
                var n = 0;
                for (var i = 0; i < shown.Count; i++)
                    if (shown[i].Name == same.Key)
                        shown[i] = (same.Key + ":" + ++n, shown[i].View);
            }
            return shown;
        }

        static void Collect(Element element, List<(string, VisualElement)> shown)
        {
            if (element is VisualElement v && element != Page)
            {
                if (!v.IsVisible)
                    return;
                if ((Text(v) != null || Picture(v) != null) && Seen(v) || Touches(v) && Touchable(v))
                    shown.Add((NameOf(v), v));
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Collect(child, shown);
        }

        /// <summary>An element by its name as Screen gives it (a bare NAME is the first NAME:N), else the page's own x:Name.</summary>
        public static Task<VisualElement> Element(string name)
        {
            return Run(() =>
            {
                var shown = Screen();
                var found = shown.FirstOrDefault(e => e.Name == name).View ?? shown.FirstOrDefault(e => e.Name == name + ":1").View;
                return found ?? Find<VisualElement>(name);
            });
        }

        /// <summary>Prints the page on screen as it is now: its page line, then each element of Screen with its text or image and its bounds.</summary>
        public static Task Look()
        {
            return Run(() =>
            {
                if (Page == null)
                    return;
                Console.WriteLine(FormsAppCompatActivity.Describe(Page));
                foreach (var (name, view) in Screen())
                {
                    var at = Bounds(view);
                    var text = Text(view);
                    Console.WriteLine("  " + name + " | " + (text != null ? "\"" + text + "\"" : Picture(view) ?? "") + " | " + $"{at.X:0}, {at.Y:0}, {at.Width:0} x {at.Height:0}");
                }
            });
        }

        /// <summary>Types text into an entry as the keyboard does: the renderer sets its text.</summary>
        public static Task Type(VisualElement view, string text)
        {
            return Run(() =>
            {
                if (!(view is InputView input) || input.IsReadOnly || !Touchable(view))
                {
                    Console.WriteLine("type: " + NameOf(view) + " can't be typed into");
                    return;
                }
                input.SetValueFromRenderer(InputView.TextProperty, text);
            });
        }

        static string NameOf(VisualElement view)
        {
            for (var e = view.Parent; e != null; e = e.Parent)
                for (var type = e.GetType(); type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    var field = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)
                        .FirstOrDefault(f => f.GetValue(e) == view);
                    if (field != null)
                        return field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
                }
            return view.GetType().Name;
        }

        static string Text(VisualElement view)
        {
            switch (view)
            {
                case Label label: return string.IsNullOrEmpty(label.Text) ? null : label.Text;
                case InputView input: return input.Text ?? "";
                default: return null;
            }
        }

        /// <summary>The file name of the image a view shows: a file's, or the resource's a stream is read from.</summary>
        static string Picture(VisualElement view)
        {
            switch ((view as Image)?.Source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case StreamImageSource stream: return Resource(stream.Stream, 3) is string r ? string.Join(".", r.Split('.').TakeLast(2)) : "stream";
                default: return null;
            }
        }

        static string Resource(Delegate d, int depth)
        {
            if (d?.Target == null || depth == 0)
                return null;
            var values = d.Target.GetType().GetFields().Select(f => f.GetValue(d.Target)).ToArray();
            return values.OfType<string>().FirstOrDefault() ?? values.OfType<Delegate>().Select(i => Resource(i, depth - 1)).FirstOrDefault(r => r != null);
        }

        static bool Seen(VisualElement view)
        {
            for (Element e = view; e is VisualElement v && e != Page; e = e.Parent)
                if (v.Opacity <= 0)
                    return false;
            return true;
        }

        static bool Touches(VisualElement view)
        {
            return view is InputView || Registrar.Registered.GetHandlerTypeForObject(view) != null
                || view is Xamarin.Forms.View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        /// <summary>Where the view is on the screen: its bounds moved by its own and its parents' places, translations and scrolling.</summary>
        static Rectangle Bounds(VisualElement view)
        {
            double x = 0, y = 0;
            for (Element e = view; e is VisualElement v && e != Page; e = e.Parent)
            {
                var scroll = v != view ? v as ScrollView : null;
                x += v.X + v.TranslationX - (scroll?.ScrollX ?? 0);
                y += v.Y + v.TranslationY - (scroll?.ScrollY ?? 0);
            }
            return new Rectangle(x, y, view.Width, view.Height);
        }

        public static Task Tap(string name) => Tap(Find<VisualElement>(name));
        public static Task Hold(string name, int milliseconds) => Hold(Find<VisualElement>(name), milliseconds);

        public static Task Tap(VisualElement view) => Hold(view, 100);

        public static async Task Hold(VisualElement view, int milliseconds)
        {
            await Press(view);
            await Task.Delay(milliseconds);
            await Release(view);
        }

        public static Task Press(VisualElement view)
        {
            return Run(() =>
            {
                if (!Touchable(view))
                {
                    Console.WriteLine("touch: " + (view.StyleId ?? view.GetType().Name) + " can't be touched");
                    return;
                }
                s_Pressed.Add(view);
                Touch(view, MotionEventActions.Down);
            });
        }

        /// <summary>The finger lifts: the Up goes to the view that got the Down.</summary>
        public static Task Release(VisualElement view)
        {
            return Run(() =>
            {
                if (s_Pressed.Remove(view))
                    Touch(view, MotionEventActions.Up);
            });
        }

        public static Task Back()
        {
            return Run(() => s_Activity.OnBackPressed());
        }

        static bool Touchable(VisualElement view)
        {
            for (Element e = view; e != null; e = e.Parent)
            {
                if (e == Page)
                    return true;
                if (e is VisualElement v && (!v.IsVisible || !v.IsEnabled || v.InputTransparent))
                    return false;
            }
            return false;
        }

        static void Touch(VisualElement view, MotionEventActions action)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(view);
            if (type != null)
            {
                var renderer = s_Renderers.GetValue(view, v =>
                {
                    var r = (IVisualElementRenderer)Activator.CreateInstance(type, s_Activity);
                    r.SetElement(v);
                    return r;
                });
                if (renderer.View.DispatchTouchEvent(new MotionEvent(action)))
                    return;
            }
            if (action == MotionEventActions.Up && view is Xamarin.Forms.View tapped)
                foreach (var tap in tapped.GestureRecognizers.OfType<TapGestureRecognizer>().ToArray())
                    tap.SendTapped(tapped);
        }

        /// <summary>
        /// The main thread: runs queued actions in time order, with a SynchronizationContext on it
        /// so that await comes back to it.
        /// </summary>
        sealed class MainLoop : SynchronizationContext
        {
            readonly PriorityQueue<Action, (long, long)> m_Queue = new PriorityQueue<Action, (long, long)>();
            readonly System.Diagnostics.Stopwatch m_Clock = System.Diagnostics.Stopwatch.StartNew();
            long m_Count;
            bool m_Stopped;

            public MainLoop(Action first)
            {
                Post(first, 0);
                s_Loop = this;
                Thread = new Thread(Loop) { Name = "main", IsBackground = true };
                Thread.Start();
            }

            public Thread Thread { get; }
            public bool Running => !m_Stopped;

            public void Post(Action action, int delay)
            {
                lock (m_Queue)
                {
                    if (m_Stopped)
                        return;
                    m_Queue.Enqueue(action, (m_Clock.ElapsedMilliseconds + delay, m_Count++));
                    Monitor.Pulse(m_Queue);
                }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Post(() => d(state), 0);
            }

            public void Stop()
            {
                lock (m_Queue)
                {
                    m_Stopped = true;
                    Monitor.Pulse(m_Queue);
                }
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                s_Own.Value = this;
                while (true)
                {
                    Action next;
                    lock (m_Queue)
                    {
                        while (true)
                        {
                            if (m_Stopped)
                                return;
                            if (m_Queue.TryPeek(out next, out var due))
                            {
                                var wait = due.Item1 - m_Clock.ElapsedMilliseconds;
                                if (wait <= 0)
                                    break;
                                Monitor.Wait(m_Queue, (int)wait);
                            }
                            else
                                Monitor.Wait(m_Queue);
                        }
                        m_Queue.Dequeue();
                    }
                    try
                    {
                        next();
                    }
                    catch (Exception e) when (AndroidEnvironment.Raise(e))
                    {
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("crash: " + e);
                        Crash = e;
                        m_Stopped = true;
                        return;
                    }
                }
            }
        }

        /// <summary>Standard output, with each line kept in Output too.</summary>
        sealed class Recorder : TextWriter
        {
            readonly TextWriter m_Out;
            readonly StringBuilder m_Line = new StringBuilder();

            public Recorder(TextWriter output)
            {
                m_Out = output;
            }

            public override Encoding Encoding => m_Out.Encoding;

            public override void Write(char value)
            {
                lock (s_Output)
                {
                    m_Out.Write(value);
                    if (value == '\n')
                    {
                        s_Output.Add(m_Line.ToString().TrimEnd('\r'));
                        m_Line.Clear();
                    }
                    else
                        m_Line.Append(value);
                }
            }

            public override void Flush()
            {
                m_Out.Flush();
            }
        }
    }
}
