// Stand-in for the phone's UI thread, as Android's main looper: one thread running posted work in
// order, with a SynchronizationContext that posts to it, so awaits in activities continue on it.
// Also the shared preferences, kept as files in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.Content;

namespace Device
{
    internal sealed class Looper : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly object gate = new object();
        readonly Thread thread;
        bool running, stopped;
        long done;

        public Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool OnThread => Thread.CurrentThread == thread;

        public long Done { get { lock (gate) return done; } }

        public bool Quiet { get { lock (gate) return queue.Count == 0 && !running; } }

        public override SynchronizationContext CreateCopy() => this;
        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.Pulse(gate);
            }
        }

        public void RunOrPost(Action action)
        {
            if (OnThread) action();
            else Post(action);
        }

        public void Invoke(Action action)
        {
            if (OnThread) { action(); return; }
            ExceptionDispatchInfo error = null;
            using (var finished = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { finished.Set(); }
                });
                finished.Wait();
            }
            error?.Throw();
        }

        public void Stop()
        {
            lock (gate) { stopped = true; Monitor.Pulse(gate); }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0 && !stopped) Monitor.Wait(gate);
                    if (stopped) return;
                    action = queue.Dequeue();
                    running = true;
                }
                try { action(); }
                catch (Exception e) { Phone.Crash(e); }
                finally
                {
                    Phone.CheckBusy();
                    lock (gate) { running = false; done++; }
                }
            }
        }
    }

    internal sealed class Prefs : ISharedPreferences
    {
        static readonly Dictionary<string, Prefs> All = new Dictionary<string, Prefs>();
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly string path;

        Prefs(string name)
        {
            path = Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml");
            if (File.Exists(path))
                foreach (var e in XDocument.Load(path).Root.Elements("string"))
                    values[(string)e.Attribute("name")] = e.Value;
        }

        public static void Reset() { lock (All) All.Clear(); }

        public static Prefs Get(string name)
        {
            lock (All)
            {
                if (!All.TryGetValue(name, out var p)) All[name] = p = new Prefs(name);
                return p;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (values) return values.TryGetValue(key, out var v) ? v : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly Prefs prefs;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();
            public Editor(Prefs prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            /// <summary>
            /// Apply writes the file at once on the calling thread, unlike Android's apply, which
            /// updates memory and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var c in changes)
                        if (c.Value == null) prefs.values.Remove(c.Key);
                        else prefs.values[c.Key] = c.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.path));
                    File.WriteAllText(prefs.path, new XElement("map", prefs.values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))) + "\n");
                }
                // This always gives true, and a failed file write throws instead, where Android's
                // commit returns false.
                return true;
            }
        }
    }
}
