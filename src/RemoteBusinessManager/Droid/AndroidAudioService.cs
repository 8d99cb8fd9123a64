using Android.Media;
using Xamarin.Forms;
using RemoteBusinessManager.Droid;
using Xamarin.Essentials;

[assembly: Dependency(typeof(AndroidAudioService))]
namespace RemoteBusinessManager.Droid
{
    public class AndroidAudioService :IAudio
    {
        public AndroidAudioService()
        {
        }

        public void PlayAudioFile(string fileName)
        {
            var player = new MediaPlayer();
            // fileName is a path inside the app's assets; a missing asset throws.
            var fd = Android.App.Application.Context.Assets.OpenFd(fileName);
            // The handler is attached before Prepare, and Prepare runs synchronously, so playback
            // begins as soon as preparation finishes.
            player.Prepared += (s, e) => {
                player.Start();
            };
            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            // The player keeps its own copy of the descriptor, and lets go of the sound once it
            // has played.
            fd.Close();
            player.Completion += (s, e) => {
                player.Release();
            };
            player.Prepare();
        }
    }
}
