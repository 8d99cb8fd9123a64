// Stand-in for the Acr.UserDialogs package: the loading dialog and the toast.
// They hold what they show, so the phone (stubs/Device) and the tests can read it.
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient
    }

    public interface IProgressDialog : IDisposable
    {
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
        public Color? BackgroundColor { get; set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        // The text of the last toast shown.
        public static string LastToast { get; private set; }

        // The title of the open loading dialog, or null when none is open.
        public static string LoadingTitle { get; private set; }

        // On Android this keeps the activity that hosts the dialogs.
        public static void Init(object activity)
        {
        }

        public IProgressDialog Loading(string title, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(title);
            if (show)
            {
                LoadingTitle = title;
            }
            return dialog;
        }

        public IDisposable Toast(ToastConfig config)
        {
            LastToast = config.Message;
            return new ProgressDialog(null);
        }

        class ProgressDialog : IProgressDialog
        {
            readonly string title;

            public ProgressDialog(string title)
            {
                this.title = title;
            }

            public void Dispose()
            {
                if (title != null && LoadingTitle == title)
                {
                    LoadingTitle = null;
                }
            }
        }
    }
}
