// Stand-in for Mono.Android: the activities and their lifecycle, the app's assets, MediaPlayer,
// and the few view, widget and Java types that the Droid code names. Activities live on one
// stack, as Android's task: StartActivity and Finish are carried out on the main thread after
// the current work item, as on Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
    }

    public class Application : Context
    {
        // The app's context: Android makes it before the first activity.
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public View ContentView { get; private set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        // The back button: by default the activity closes.
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(View view) => ContentView = view;

        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Looper.MainLooper.Post(() => ActivityStack.Remove(this));
        }

        internal void Create(Bundle bundle)
        {
            OnCreate(bundle);
            OnStart();
            Resume();
        }

        internal void Resume()
        {
            OnResume();
            (ContentView as SurfaceView)?.Holder.Created();
        }

        internal void Pause()
        {
            OnPause();
            (ContentView as SurfaceView)?.Holder.Destroyed();
        }

        internal void Restart()
        {
            OnRestart();
            OnStart();
            Resume();
        }

        internal void Stop() => OnStop();

        internal void Destroy() => OnDestroy();
    }

    // The task's back stack, as Android's activity manager keeps it. The phone reads Current and
    // launches the MainLauncher activity with Launch.
    public static class ActivityStack
    {
        static readonly List<Activity> stack = new List<Activity>();

        public static Activity Current => stack.LastOrDefault();

        // Posts the start of the app's MainLauncher activity, the [Activity(MainLauncher = true)]
        // class of the app's assemblies, as Android reads it from the manifest.
        public static Type Launch()
        {
            var type = Android.Runtime.AppFolder.LoadReferencing(typeof(Activity).Assembly.GetName().Name)
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                    && t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(x => x.MainLauncher));
            if (type == null)
            {
                throw new InvalidOperationException("No activity has [Activity(MainLauncher = true)].");
            }
            Start(type);
            return type;
        }

        internal static void Start(Type type)
        {
            Looper.MainLooper.Post(() =>
            {
                var below = Current;
                below?.Pause();
                var activity = (Activity)Activator.CreateInstance(type);
                stack.Add(activity);
                activity.Create(null);
                below?.Stop();
            });
        }

        internal static void Remove(Activity activity)
        {
            if (!stack.Contains(activity))
            {
                return;
            }
            bool wasCurrent = activity == Current;
            if (wasCurrent)
            {
                activity.Pause();
            }
            stack.Remove(activity);
            if (wasCurrent)
            {
                Current?.Restart();
            }
            activity.Stop();
            activity.Destroy();
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public AssetManager Assets { get; } = new AssetManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public void StartActivity(Type type) => Android.App.ActivityStack.Start(type);
    }

    public class ContentResolver
    {
    }
}

namespace Android.Content.Res
{
    // The app's assets: the head's Assets folder, copied beside the program.
    public class AssetManager
    {
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Assets");

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), 0, new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor
    {
        bool closed;

        public AssetFileDescriptor(Java.IO.FileDescriptor fd, long startOffset, long length)
        {
            FileDescriptor = fd;
            StartOffset = startOffset;
            Length = length;
            Open++;
        }

        // The descriptors opened and not closed yet, which the phone shows.
        public static int Open { get; private set; }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset { get; }
        public long Length { get; }

        public void Close()
        {
            if (!closed)
            {
                closed = true;
                Open--;
            }
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Media
{
    // Plays nothing aloud: it checks the source can be read, and the phone shows what was played
    // and the players not released yet. A sound completes at once after it starts.
    public class MediaPlayer
    {
        Java.IO.FileDescriptor source;
        bool released;

        public MediaPlayer()
        {
            Held++;
        }

        public static string LastPlayed { get; private set; }
        public static int PlayCount { get; private set; }
        public static int Held { get; private set; }

        public event EventHandler Prepared;
        public event EventHandler Completion;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            source = fd;
        }

        public void Prepare()
        {
            using (File.OpenRead(source.Path))
            {
            }
            Looper.MainLooper.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        }

        public void Start()
        {
            LastPlayed = Path.GetFileName(source.Path);
            PlayCount++;
            Looper.MainLooper.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        public void Release()
        {
            if (!released)
            {
                released = true;
                Held--;
            }
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        CenterVertical = 16,
        Center = 17,
    }

    public class View
    {
        public View(Context context)
        {
        }
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    // Its surface exists while its activity is in front.
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
        }

        public SurfaceHolder Holder { get; } = new SurfaceHolder();

        public class SurfaceHolder : ISurfaceHolder
        {
            readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
            bool created;

            public void AddCallback(ISurfaceHolderCallback callback) => callbacks.Add(callback);

            internal void Created()
            {
                created = true;
                foreach (var c in callbacks.ToList())
                {
                    c.SurfaceCreated(this);
                    c.SurfaceChanged(this, Android.Graphics.Format.Rgb565, 1080, 1920);
                }
            }

            internal void Destroyed()
            {
                if (!created)
                {
                    return;
                }
                created = false;
                foreach (var c in callbacks.ToList())
                {
                    c.SurfaceDestroyed(this);
                }
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            // The stand-in device's ANDROID_ID: 16 hex digits, fixed for this machine.
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}

namespace Android.Graphics
{
    public enum Format
    {
        Rgb565 = 4,
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context)
        {
        }

        public Android.Views.GravityFlags Gravity { get; set; }
    }
}

namespace Android.Util
{
    public class SparseArray
    {
        readonly SortedList<int, Java.Lang.Object> items = new SortedList<int, Java.Lang.Object>();

        public void Append(int key, Java.Lang.Object value) => items[key] = value;
        public int Size() => items.Count;
        public Java.Lang.Object ValueAt(int index) => items.Values[index];
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // On Android this copies the library resource ids into the app's Resource class; the
        // stand-in has no compiled resources, so there is nothing to copy.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public class FileNotFoundException : System.IO.IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Java.Net
{
    // AndroidSocketService imports Java.Net and calls nothing in it.
    public class InetAddress : Java.Lang.Object
    {
    }
}
