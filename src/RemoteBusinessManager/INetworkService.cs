/*
 * Tells whether a server at the given address can be reached.
 */
namespace RemoteBusinessManager
{
    public interface INetworkService
    {
        bool IsServerReachable(string address);
    }
}
