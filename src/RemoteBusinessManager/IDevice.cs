/*
 * Gives a string that identifies the device; Android returns its ANDROID_ID.
 */
namespace RemoteBusinessManager
{
    public interface IDevice
    {
        string GetIdentifier();
    }
}
