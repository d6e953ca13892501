/*
 * Asks the device to rotate by writing a UIInterfaceOrientation value to UIDevice's "orientation"
 * key through key-value coding. The three methods share this pattern and differ only in the value
 * they send: landscape right, portrait or unknown.
 */
using Foundation;
using UIKit;

namespace EduSystemViewer
{
    class OrientationHandler
    {
        public void ForceLandscape()
        {
            NSNumber value = new NSNumber((int)UIInterfaceOrientation.LandscapeRight);
            UIDevice.CurrentDevice.SetValueForKey(value, new NSString("orientation"));
        }

        public void ForcePortrait()
        {
            NSNumber value = new NSNumber((int)UIInterfaceOrientation.Portrait);
            UIDevice.CurrentDevice.SetValueForKey(value, new NSString("orientation"));
        }

        public void SetAny()
        {
            NSNumber value = new NSNumber((int)UIInterfaceOrientation.Unknown);
            UIDevice.CurrentDevice.SetValueForKey(value, new NSString("orientation"));
        }
    }
}
