/*
 * Builds a support e-mail body and opens it in the device's mail handler through a mailto link,
 * with subject and body URL-escaped.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AppServices
{
  using Log = UnityFramework.Log;

  public static class EmailServices
  {
    public static string GetBodyTemplate(Version version, string installationId, bool includeLog)
    {
      // The header line is followed by two line breaks because {2} appears twice; when requested,
      // the log lines follow directly, joined by line breaks.
      var result = string.Format("Version: {0}, User ID: {1} (DO NOT REMOVE){2}{2}", version, installationId, Environment.NewLine);

      if (includeLog)
      {
        result += string.Join(Environment.NewLine, Log.GetLog());
      }
      
      return result;
    }

    public static void Send(string subject, string body)
    {
      Application.OpenURL("mailto:support@mail.example?subject=" + EscapeUrl(subject) + "&body=" + EscapeUrl(body));
    }

    internal static string EscapeUrl(string url)
    {
      // EscapeURL encodes a space as '+', which mailto does not read as a space, so it is turned
      // into %20: "a b" becomes "a+b" and then "a%20b".
      return WWW.EscapeURL(url).Replace("+", "%20");
    }
  }
}
