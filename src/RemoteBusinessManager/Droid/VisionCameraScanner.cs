/*
 * Chooses a barcode-scanning path for the Operations page. If the Google Play Services barcode
 * detector can run, CameraActivity is started; if not, the page's ZXing scanner is used.
 */
using Android.App;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Almohaseb3Mobile;
using Almohaseb3Mobile.Droid;
using AndroidX.AppCompat.App;
using Plugin.CurrentActivity;
using RemoteBusinessManager.Droid;


[assembly: Xamarin.Forms.Dependency(typeof(VisionCameraScanner))]
namespace RemoteBusinessManager.Droid
{
	public class VisionCameraScanner : AppCompatActivity, ICameraScan
	{
		private OperationsPage page;

		public VisionCameraScanner()
		{
		}

		/// <summary>
		/// As an async void method, the caller cannot await it or catch what StartZxing throws.
		/// </summary>
		public async void Scan(OperationsPage opPage)
		{
			page = opPage;
			BarcodeDetector barcodeDetector = new BarcodeDetector.Builder(CrossCurrentActivity.Current.AppContext).Build();
			// IsOperational is false when the device's vision libraries are not available yet.
			if (!barcodeDetector.IsOperational)
			{
                await page.StartZxing();
            }
			else
			{
                 CrossCurrentActivity.Current.Activity.StartActivity(typeof(CameraActivity));
            }
			// This detector only answered IsOperational; CameraActivity builds its own.
			barcodeDetector.Release();
		}
	}
}
