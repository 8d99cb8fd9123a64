using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Almohaseb3Mobile
{
    /// <summary>
    /// Scans with the camera, hands the code to OperationsPage through CameraBarcode, which its
    /// OnAppearing looks up, and then closes.
    /// </summary>
    public class BarcodeScannerPage : ZXingScannerPage
    {
        public BarcodeScannerPage()
        {
            OnScanResult += (result) =>
            {
                IsScanning = false;
                OperationsPage.CameraBarcode = result.Text;
                Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
            };
        }
    }
}
