// Stand-in for the ZXing.Net.Mobile.Forms package: the camera scanner page over ZXing.Net's
// Result. The phone's camera (stubs/Android) hands it what it sees through Scan.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; } = true;

        // The camera sees a barcode; like the real page, only a scanning page reports it.
        public void Scan(string code)
        {
            if (IsScanning)
            {
                OnScanResult?.Invoke(new Result(code, null, null, BarcodeFormat.All_1D));
            }
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        // On Android this sets up the camera renderer; here the phone's camera is used directly.
        public static void Init()
        {
        }
    }
}
