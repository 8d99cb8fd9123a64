// Stand-in for Xamarin.GooglePlayServices.Vision: the barcode detector and the camera source.
// The phone's camera (its `scan CODE` command) hands each running CameraSource a frame showing
// the code; the detector finds it and gives it to its processor on the camera's thread, as on
// Android. The detector is always operational.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Gms.Vision
{
    public class Frame
    {
        internal Frame(string code)
        {
            Code = code;
        }

        internal string Code { get; }
    }

    public abstract class Detector : Java.Lang.Object
    {
        IProcessor processor;

        public virtual bool IsOperational => true;

        public void SetProcessor(IProcessor processor) => this.processor = processor;

        public abstract SparseArray Detect(Frame frame);

        public void ReceiveFrame(Frame frame)
        {
            var items = Detect(frame);
            if (items.Size() > 0)
            {
                processor?.ReceiveDetections(new Detections(items));
            }
        }

        public void Release() => processor?.Release();

        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            internal Detections(SparseArray items)
            {
                DetectedItems = items;
            }

            public SparseArray DetectedItems { get; }
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        static readonly List<CameraSource> running = new List<CameraSource>();
        readonly Detector detector;

        CameraSource(Detector detector)
        {
            this.detector = detector;
        }

        /// <summary>
        /// In this stub, Start ignores the holder and only adds the source to the running list; the
        /// real CameraSource opens the camera and draws its preview on the holder's surface.
        /// </summary>
        public CameraSource Start(ISurfaceHolder holder)
        {
            lock (running)
            {
                running.Add(this);
            }
            return this;
        }

        public void Stop()
        {
            lock (running)
            {
                running.Remove(this);
            }
        }

        public void Release()
        {
            Stop();
            detector.Release();
        }

        // The phone's camera sees a barcode; false when no camera is running.
        public static bool Show(string code)
        {
            List<CameraSource> sources;
            lock (running)
            {
                sources = new List<CameraSource>(running);
            }
            foreach (var source in sources)
            {
                source.detector.ReceiveFrame(new Frame(code));
            }
            return sources.Count > 0;
        }

        public class Builder
        {
            readonly Detector detector;

            public Builder(Context context, Detector detector)
            {
                this.detector = detector;
            }

            public CameraSource Build() => new CameraSource(detector);
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public class Barcode : Java.Lang.Object
    {
        public string RawValue { get; set; }
    }

    public class BarcodeDetector : Detector
    {
        BarcodeDetector()
        {
        }

        /// <summary>
        /// In this stub, the frame already carries its code as text, so it becomes a single Barcode
        /// at key 0; the real detector decodes the image and can find several barcodes in one
        /// frame.
        /// </summary>
        public override SparseArray Detect(Frame frame)
        {
            var items = new SparseArray();
            if (!string.IsNullOrEmpty(frame.Code))
            {
                items.Append(0, new Barcode { RawValue = frame.Code });
            }
            return items;
        }

        public class Builder
        {
            public Builder(Context context)
            {
            }

            public BarcodeDetector Build() => new BarcodeDetector();
        }
    }
}
