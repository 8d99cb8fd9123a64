// Stand-in for the Plugin.CurrentActivity package: the activity in front and the app's context.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        Context AppContext { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        class CurrentActivityImplementation : ICurrentActivity
        {
            // The package follows the activity lifecycle; the stand-in asks the task's stack.
            public Activity Activity => ActivityStack.Current;

            public Context AppContext => Application.Context;

            public void Init(Activity activity, Bundle bundle)
            {
            }
        }
    }
}
