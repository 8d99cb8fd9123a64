// Stand-in for Android's main Looper (Mono.Android): the app's one main thread. It runs queued
// work in order and is its own SynchronizationContext, so await continuations and async void
// handlers come back to it, as on a phone. What a work item throws is kept in Errors (Android
// would show a crash) and the thread goes on.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int pending;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static Looper MainLooper { get; private set; }

        public ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        // Runs on the main thread after every work item; the headless Forms platform syncs the
        // visible pages here.
        public event Action AfterWork;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        // Work queued or running.
        public int Pending => Volatile.Read(ref pending);

        public static void PrepareMainLooper()
        {
            if (MainLooper == null)
            {
                MainLooper = new Looper();
            }
        }

        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending); // the looper has quit
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        // Runs f on the main thread and waits for its result; what f throws is thrown here.
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrentThread)
            {
                return f();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(f());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            // Android reports an app whose main thread stays blocked as not responding (ANR).
            if (Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(20))).Result != done.Task)
            {
                throw new TimeoutException("ANR: the app's main thread has not answered for 20 s");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        public void Quit() => queue.CompleteAdding();

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Run(action);
                Run(AfterWork);
                Interlocked.Decrement(ref pending);
            }
        }

        void Run(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Errors.Enqueue(e);
            }
        }
    }
}
