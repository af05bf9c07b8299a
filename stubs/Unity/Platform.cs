// Stand-in for Unity's device and platform calls: the Android bridge, the handheld vibrator and
// the store's review prompt. No such device or store is here; the calls log what they would do.
namespace UnityEngine
{
    public class AndroidJavaObject { }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Vibrate: no vibrator on this device");
        }
    }
}

namespace UnityEngine.iOS
{
    public static class Device
    {
        public static bool RequestStoreReview()
        {
            Debug.Log("RequestStoreReview: no store on this device");
            return false;
        }
    }
}
