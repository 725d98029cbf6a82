// Plain stand-ins for the platform's parts that cannot be had here:
// - AndroidJavaClass/AndroidJavaObject: the Android activity (com.unity3d.player.UnityPlayer's currentActivity) and
//   its ad SDK. Banners and interstitials are only written to the console; a rewarded video is always there, plays
//   to its end, and then the activity does what its Java side does: UnitySendMessage("GameController", "Android_video", "1").
// - Social: the platform leaderboard, a sign-in service. No player is signed in, so a score report answers false.
// - iOSHapticFeedback: the haptic plug-in, a device. It writes the feedback it would play.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public void Call(string methodName)
        {
            Debug.Log("activity: " + methodName);
            if (methodName == "showVideo")
            {
                GameObject.Find("GameController").SendMessage("Android_video", "1");
            }
        }

        public T Call<T>(string methodName)
        {
            return (T)(object)(methodName == "hasVideoAds");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)new AndroidJavaObject();
        }
    }

    public static class Social
    {
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback(false);
        }
    }
}

public class iOSHapticFeedback
{
    public enum iOSFeedbackType
    {
        ImpactLight,
        ImpactMedium,
        Failure
    }

    public static iOSHapticFeedback Instance { get; } = new iOSHapticFeedback();

    public void Trigger(iOSFeedbackType feedbackType)
    {
        Console.WriteLine("haptic: " + feedbackType);
    }
}
