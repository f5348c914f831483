/*
 * Loads id-keyed facts from a pipe-separated resource file at construction and hands them out one
 * at a time, in random order, through GetFact. No fact repeats until every fact has been shown.
 * The shown set lives in the saved game progress, so the cycle carries across sessions; once all
 * are shown, that record is reset and a new cycle begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;
using Log = UnityFramework.Log;

namespace Assets.Scripts.AppServices
{
  public class FactsServices
  {
    private readonly Dictionary<string, ResourceString> _records;
    private readonly GameProgress _progress;
    private readonly Random _random;
    private readonly GameManager _gameManager;

    public FactsServices(GameApplication application)
    {
      _records = new Dictionary<string, ResourceString>();
      _gameManager = (GameManager)application.GameManager;
      _progress = _gameManager.Progress;
      // Seeded with the millisecond part of the current time, a value from 0 to 999.
      _random = new Random(DateTime.Now.Millisecond);
      
      Load();
    }

    public string GetFact()
    {
      if (_records.Empty())
      {
        return null;
      }

      var records = _records.Keys.Shuffle(_random).ToArray();
      // Takes the first unshown id in shuffled order; with keys a, b, c where a and b are shown, c
      // is chosen whatever the shuffle.
      var id = records.FirstOrDefault(key => !_progress.IsFactShown(key));

      // When every fact was shown, the first shuffled id is taken and the shown record cleared;
      // marking it below makes it the first fact of the new cycle.
      if (id == null)
      {
        id = records.First();
        _progress.ResetShownFacts();
      }
      
      var fact = _records[id];
      var language = _gameManager.Settings.Language;
      
      _progress.FactShown(id);
      _progress.Save();

      return language.Translate(fact);
    }
    
    private void Load()
    {
      try
      {
        var textAsset = (UnityEngine.TextAsset)UnityEngine.Resources.Load("Data/Facts");
        // Each non-empty line is id|text|text, and the two text fields go to ResourceString. A
        // duplicate id or a line with fewer than three fields throws; the catch logs it, loading
        // stops there and the facts added so far are kept.
        var facts = textAsset.text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        facts.ForEach(fact =>
        {
          var values = fact.Split('|');
          _records.Add(values[0], new ResourceString(values[1], values[2]));
        });
      }
      catch (Exception ex)
      {
        Log.Error(ex, "TipsServices.Load");
      }
    }
  }
}
