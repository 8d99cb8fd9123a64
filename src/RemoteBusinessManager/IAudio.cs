/*
 * Lets shared code play a sound file by its name, such as "beep.mp3".
 */
namespace RemoteBusinessManager
{
    public interface IAudio
    {
        void PlayAudioFile(string fileName);
    }
}
