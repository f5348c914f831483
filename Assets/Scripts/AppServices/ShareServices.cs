/*
 * Share first builds an Android ACTION_SEND text intent and starts it through a system chooser on
 * the current Unity activity. Any exception thrown along the way, such as on platforms without
 * Java, is logged, and the text goes instead to a mailto URL whose subject and body EmailServices
 * escapes. The title is used only for the chooser caption.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AppServices
{
  using Log = UnityFramework.Log;

  public static class ShareServices
  {
    // Shares the text through the Android share sheet (title = its caption); off Android, where Java is not available,
    // through a new e-mail as EmailServices does.
    public static void Share(string title, string subject, string text)
    {
      Log.Message("Share: title '{0}', subject '{1}', text '{2}'", title, subject, text);

      // Any exception from the Java calls leads to the e-mail fallback.
      try
      {
        ShareOnAndroid(title, subject, text);
      }
      catch (Exception ex)
      {
        Log.Warning("Share intent not available ({0}), sharing by e-mail", ex.Message);
        // The title is dropped here; only the subject and the text go into the mailto URL.
        Application.OpenURL("mailto:?subject=" + EmailServices.EscapeUrl(subject) + "&body=" + EmailServices.EscapeUrl(text));
      }
    }

    private static void ShareOnAndroid(string title, string subject, string text)
    {
      // The using declarations release each Java reference when the method returns.
      using var intentClass = new AndroidJavaClass("android.content.Intent");
      using var intent = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_SEND"));
      intent.Call<AndroidJavaObject>("setType", "text/plain");
      intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
      intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

      // Wrapping the intent in a chooser makes the system show the share sheet with the title as
      // its caption.
      using var chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, title);
      using var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      // The current Unity activity starts the chooser.
      using var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
      activity.Call("startActivity", chooser);
    }
  }
}
