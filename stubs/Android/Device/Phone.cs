// Stand-in for the phone that runs the app, doing the host's part of Android: starts the
// application and its launcher activity, keeps the activity stack and calls the lifecycle, prints
// intents meant for other apps, waits for the app to go idle and runs typed commands on the UI
// thread.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Device
{
    internal sealed class Refused : Exception
    {
        public Refused(string message) : base(message) { }
    }

    public static partial class Phone
    {
        /// <summary>
        /// The stub reports a fixed 1080 by 1920 screen, whatever a real device's size would be.
        /// </summary>
        internal const int ScreenWidth = 1080, ScreenHeight = 1920;
        const int QuietMs = 600, StaleBusyMs = 3000, GiveUpMs = 60000;

        internal static AppResources Res;
        internal static Looper Looper;
        internal static string DataDir;
        internal static volatile bool GpsOn = true;
        internal static volatile Android.Locations.Location Fix;
        internal static volatile string LastToast;
        internal const int FixDelayMs = 1000;
        static volatile bool busyDialog;
        static int locating;
        static readonly List<Activity> Stack = new List<Activity>();
        static readonly object OutGate = new object();
        static TextWriter output, log;
        static Assembly app;
        static Type launcher;

        internal static Activity Top { get { lock (Stack) return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; } }

        public static int Run(Assembly app, string[] args, TextReader input, TextWriter output)
        {
            Phone.app = app;
            Phone.output = output;
            var extras = new List<string>();
            string data = "data";
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else extras.Add(args[i]);
            DataDir = Path.GetFullPath(data);
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataDir);
            lock (Stack) Stack.Clear();
            Prefs.Reset();
            GpsOn = true; Fix = null; LastToast = null; busyDialog = false; locating = 0;

            var problems = new List<string>();
            Res = AppResources.Load(app, problems);
            launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null) problems.Add("the app has no activity with MainLauncher = true");
            if (problems.Count > 0)
            {
                foreach (var p in problems) Say("error: " + p);
                lock (OutGate) output.Flush();
                return 1;
            }

            var consoleOut = Console.Out;
            log = TextWriter.Synchronized(new StreamWriter(Path.Combine(DataDir, "app.log"), true) { AutoFlush = true });
            Console.SetOut(log);
            Looper = new Looper();
            try
            {
                Looper.Invoke(() =>
                {
                    var type = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                    var application = type == null ? new Application() : (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                    Application.Context = application;
                    application.OnCreate();
                });
                Execute("launch " + string.Join(" ", extras));
                WaitIdle();
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == "" || line.StartsWith("#")) continue;
                    WaitIdle();
                    if (line == "quit") break;
                    Execute(line);
                }
                if (line == null) WaitIdle();
                try
                {
                    Looper.Invoke(() =>
                    {
                        var top = Top;
                        if (top == null) return;
                        if (top.Resumed) { top.Resumed = false; top.OnPause(); }
                        if (top.Started) { top.Started = false; top.OnStop(); }
                    });
                }
                catch (Exception e) { Crash(e); }
                return 0;
            }
            catch (Exception e)
            {
                Say("error: " + Describe(e));
                WriteLog(e.ToString());
                return 1;
            }
            finally
            {
                Looper.Stop();
                lock (OutGate) output.Flush();
                Console.SetOut(consoleOut);
                log.Dispose();
                log = null;
            }
        }

        static void Execute(string line)
        {
            try
            {
                Looper.Invoke(() => Command(line));
                if (typing != null) { WaitIdle(); Looper.Invoke(typing); }
            }
            catch (Exception e)
            {
                Say("error: " + Describe(e));
                WriteLog(e.ToString());
            }
            finally { typing = null; }
            lock (OutGate) output.Flush();
        }

        internal static void Say(string line)
        {
            lock (OutGate) output.WriteLine(line);
        }

        internal static void WriteLog(string line)
        {
            try { (log ?? Console.Out).WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + line); }
            catch (ObjectDisposedException) { }
        }

        static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            return e is Refused ? e.Message : e.GetType().Name + ": " + e.Message;
        }

        internal static void Crash(Exception e)
        {
            Say("error: app crashed: " + Describe(e));
            WriteLog("crash: " + e);
        }

        internal static void LocationRequest(int change) => Interlocked.Add(ref locating, change);

        internal static void CheckBusy()
        {
            var top = Top;
            if (top == null) { busyDialog = false; return; }
            lock (top.Dialogs)
                busyDialog = top.Dialogs.OfType<AlertDialog>().Any(d => d.IsShowing && HasSpinner(d.View));
        }

        static bool HasSpinner(Android.Views.View v) =>
            v != null && v.Visibility == Android.Views.ViewStates.Visible &&
            (v is Android.Widget.ProgressBar p && p.Indeterminate || v is Android.Views.ViewGroup g && g.Children.Any(HasSpinner));

        static void WaitIdle()
        {
            var clock = Stopwatch.StartNew();
            long doneSeen = -1, completedSeen = -1, activeAt = 0;
            while (clock.ElapsedMilliseconds < GiveUpMs)
            {
                long done = Looper.Done, completed = ThreadPool.CompletedWorkItemCount, now = clock.ElapsedMilliseconds;
                if (done != doneSeen || completed != completedSeen || !Looper.Quiet || ThreadPool.PendingWorkItemCount > 0 || Volatile.Read(ref locating) > 0) activeAt = now;
                doneSeen = done; completedSeen = completed;
                long quiet = now - activeAt;
                if (quiet >= QuietMs && (!busyDialog || quiet >= StaleBusyMs)) return;
                Thread.Sleep(20);
            }
            WriteLog("device: still busy after " + GiveUpMs / 1000 + " s, going on");
        }

        internal static void Start(Intent intent, Activity caller, int requestCode)
        {
            // An intent with no component is never matched to an activity as Android would match
            // an implicit intent; it is only printed as an "opens:" line.
            if (intent.Component == null) { Opens(intent); return; }
            Looper.Post(() => Show(intent, caller, requestCode));
        }

        static void Opens(Intent intent)
        {
            var target = intent.Action == Intent.ActionChooser && intent.Extras.TryGetValue(Intent.ExtraIntent, out var t) && t is Intent ti ? ti : intent;
            var what = target.Data?.ToString() ?? (target.Extras.TryGetValue(Intent.ExtraText, out var x) ? x as string : null);
            Say("opens: " + target.Action + (what == null ? "" : " " + what.Replace("\r", "\\r").Replace("\n", "\\n")));
        }

        static bool NoHistory(Activity a) => a.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;

        static void Show(Intent intent, Activity caller, int requestCode)
        {
            var a = (Activity)Activator.CreateInstance(intent.Component);
            a.Intent = intent;
            a.Caller = caller;
            a.RequestCode = requestCode;
            a.Title = a.GetType().GetCustomAttribute<ActivityAttribute>()?.Label
                      ?? app.GetTypes().Select(t => t.GetCustomAttribute<ApplicationAttribute>()?.Label).FirstOrDefault(l => l != null) ?? "";
            var prev = Top;
            if (prev != null && prev.Resumed) { prev.Resumed = false; prev.OnPause(); }
            lock (Stack) Stack.Add(a);
            // OnCreate always gets a null bundle, since activities are never recreated here,
            // unlike Android, which passes the saved state when it recreates an activity.
            a.OnCreate(null);
            if (!a.IsFinishing)
            {
                a.Started = true; a.OnStart();
                a.Resumed = true; a.OnResume();
                if (!a.Attached) { a.Attached = true; a.OnAttachedToWindow(); }
            }
            if (prev != null)
            {
                if (prev.Started) { prev.Started = false; prev.OnStop(); }
                if (NoHistory(prev)) Remove(prev);
            }
            if (a.IsFinishing) Remove(a);
        }

        internal static void Finish(Activity a)
        {
            a.IsFinishing = true;
            Looper.Post(() => Remove(a));
        }

        static void Remove(Activity a)
        {
            lock (Stack) if (a.IsDestroyed || !Stack.Contains(a)) return;
            a.IsFinishing = true;
            bool wasTop = a == Top;
            if (a.Resumed) { a.Resumed = false; a.OnPause(); }
            lock (Stack) Stack.Remove(a);
            if (a.RequestCode >= 0 && a.Caller != null && !a.Caller.IsDestroyed)
                a.Caller.OnActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
            var top = Top;
            if (wasTop && top != null && !top.Resumed)
            {
                if (!top.Started) { top.Started = true; top.OnStart(); }
                top.Resumed = true; top.OnResume();
            }
            if (a.Started) { a.Started = false; a.OnStop(); }
            a.OnDestroy();
            a.IsDestroyed = true;
            lock (a.Dialogs) foreach (var d in a.Dialogs.ToArray()) d.Dismiss();
            if (Top == null) Say("app closed");
        }
    }
}
