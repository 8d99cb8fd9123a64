using Android.App;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using RemoteBusinessManager;
using Xamarin.Forms;

namespace Almohaseb3Mobile.Droid
{
    // The camera screen that VisionCameraScanner starts. The Vision BarcodeDetector reads the
    // frames of a CameraSource shown on a SurfaceView built in code (no layout resource). The
    // first barcode goes to OperationsPage.CameraBarcode, with the beep, and the activity
    // finishes; OperationsPage looks the code up when it appears again.
    [Activity(Label = "CameraActivity")]
    public class CameraActivity : AppCompatActivity, ISurfaceHolderCallback, Detector.IProcessor
    {
        CameraSource cameraSource;
        bool scanned;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var surfaceView = new SurfaceView(this);
            SetContentView(surfaceView);
            var barcodeDetector = new BarcodeDetector.Builder(this).Build();
            barcodeDetector.SetProcessor(this);
            cameraSource = new CameraSource.Builder(this, barcodeDetector).Build();
            surfaceView.Holder.AddCallback(this);
        }

        protected override void OnDestroy()
        {
            cameraSource.Release();
            base.OnDestroy();
        }

        public void SurfaceCreated(ISurfaceHolder holder) => cameraSource.Start(holder);

        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {
        }

        public void SurfaceDestroyed(ISurfaceHolder holder) => cameraSource.Stop();

        // Runs on the camera's thread for each frame that holds barcodes.
        public void ReceiveDetections(Detector.Detections detections)
        {
            if (scanned || detections.DetectedItems.Size() == 0)
            {
                return;
            }
            scanned = true;
            var code = ((Barcode)detections.DetectedItems.ValueAt(0)).RawValue;
            RunOnUiThread(() =>
            {
                OperationsPage.CameraBarcode = code;
                DependencyService.Get<IAudio>().PlayAudioFile("beep.mp3");
                Finish();
            });
        }

        public void Release()
        {
        }
    }
}
