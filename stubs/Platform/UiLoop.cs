// Stands in for Android's main (UI) thread and its message loop: one thread that runs the work
// posted to it and is the app's SynchronizationContext, so async continuations and
// BeginInvokeOnMainThread come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zalraria.Platform
{
    public sealed class UiLoop : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly Thread _thread;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        long _lastActivity;
        bool _running;
        int _httpInFlight;

        /// <summary>Runs on the loop each time it runs out of work (the screen pass).</summary>
        public Action Idle { get; set; }

        public UiLoop()
        {
            DiagnosticListener.AllListeners.Subscribe(this);
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsLoopThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue)
            {
                _queue.Enqueue(() => d(state));
                _lastActivity = _clock.ElapsedMilliseconds;
                Monitor.Pulse(_queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the action on the loop and waits for it; its exception is thrown here.</summary>
        public void Invoke(Action action)
        {
            if (IsLoopThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
            }
            if (error != null) throw error;
        }

        public T Invoke<T>(Func<T> func) { T result = default; Invoke(() => { result = func(); }); return result; }

        /// <summary>
        /// Waits until the loop is idle, no HTTP request of this process is in flight and nothing has
        /// happened for quietMs; false if still busy after maxMs.
        /// </summary>
        public bool WaitIdle(int quietMs = 300, int maxMs = 20000)
        {
            for (var start = _clock.ElapsedMilliseconds; _clock.ElapsedMilliseconds - start < maxMs; Thread.Sleep(20))
                lock (_queue)
                    if (_queue.Count == 0 && !_running && Volatile.Read(ref _httpInFlight) == 0 && _clock.ElapsedMilliseconds - _lastActivity >= quietMs)
                        return true;
            return false;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work;
                lock (_queue)
                {
                    _running = false;
                    while (_queue.Count == 0) Monitor.Wait(_queue);
                    work = _queue.Dequeue();
                    _running = true;
                }
                Execute(work);
                bool empty;
                lock (_queue) empty = _queue.Count == 0;
                if (empty && Idle != null) Execute(Idle);
                lock (_queue) _lastActivity = _clock.ElapsedMilliseconds;
            }
        }

        // An exception on the UI thread (e.g. from an async void) is printed and the loop goes on.
        static void Execute(Action action)
        {
            try { action(); }
            catch (Exception e) { Console.WriteLine($"[UI] excepción no controlada: {e}"); }
        }

        // HttpClient requests of this process in flight, counted from the runtime's own diagnostics.
        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _httpInFlight);
            if (e.Key != "System.Net.Http.HttpRequestOut.Stop") return;
            Interlocked.Decrement(ref _httpInFlight);
            lock (_queue) _lastActivity = _clock.ElapsedMilliseconds;
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
