using System;
using System.Collections.Generic;
using UnityFramework;
using UnityFramework.API;
using Log = UnityFramework.Log;

namespace Assets.Scripts.AppServices
{
  // Shows each tip of Resources "Data/Tips" (lines "id|English|Russian") once, in the message box;
  // the ids of the tips shown or suppressed are kept in the game progress.
  public class TipsServices
  {
    private readonly Dictionary<string, ResourceString> _records;
    private readonly GameApplication _application;
    private readonly GameManager _gameManager;

    public TipsServices(GameApplication application)
    {
      _records = new Dictionary<string, ResourceString>();
      _application = application;
      _gameManager = (GameManager)application.GameManager;

      Load();
    }

    // Marks the tip as shown without showing it (e.g. the part it tells about was bought or restored).
    public void SuppressTip(string id)
    {
      _gameManager.Progress.TipShown(id);
      _gameManager.Progress.Save();
    }

    public void ShowTip(string id, Action closed)
    {
      ShowTip(id, ResourceStrings.Tip, false, closed);
    }

    public void ShowTip(string id, ResourceString title, Action closed)
    {
      ShowTip(id, title, false, closed);
    }

    // Shows the tip once; a tip already shown (or unknown) calls back at once, otherwise the callback runs when the box closes.
    public void ShowTip(string id, ResourceString title, bool stopTime, Action closed)
    {
      var progress = _gameManager.Progress;
      ResourceString tip;

      if (!_records.TryGetValue(id, out tip))
      {
        Log.Warning("Tip {0} not found", id);
        closed();
        return;
      }

      if (progress.IsTipShown(id))
      {
        closed();
        return;
      }

      // Marked and saved before the box opens, so the tip is never offered twice, even if the box
      // is never closed.
      progress.TipShown(id);
      progress.Save();

      var language = _gameManager.Settings.Language;

      _application.MessageBox.Show(language.Translate(title), language.Translate(tip), MessageBoxIcon.Info, MessageBoxButton.Ok, stopTime,
        button => closed());
    }

    private void Load()
    {
      try
      {
        var textAsset = (UnityEngine.TextAsset)UnityEngine.Resources.Load("Data/Tips");
        // Blank lines and any mix of CR and LF line endings produce no entries.
        var tips = textAsset.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var tip in tips)
        {
          var values = tip.Split('|');
          // Lines with fewer than three fields are skipped; fields after the third are ignored.
          if (values.Length < 3)
          {
            Log.Warning("TipsServices.Load: wrong line '{0}'", tip);
            continue;
          }

          // A later line with the same id replaces the earlier one.
          _records[values[0]] = new ResourceString(values[1], values[2]);
        }
      }
      catch (Exception ex)
      {
        // A missing or unreadable asset leaves the table empty, so every ShowTip then logs "not
        // found" and calls back at once.
        Log.Error(ex, "TipsServices.Load");
      }
    }
  }
}
