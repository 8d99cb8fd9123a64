/*
 * Starts a camera barcode scan on behalf of the given OperationsPage.
 */
namespace RemoteBusinessManager
{
    public interface ICameraScan
    {
        void Scan(Almohaseb3Mobile.OperationsPage opPage);
    }
}
