/*
 * A thin wrapper that lets other code replace the whole content of one UI Text.
 */
using UnityEngine.UI;
using UnityFramework;
 
namespace Assets.Scripts.Scenes.Level
{
 
public class PerformanceStatText : ApplicationScript
{
    public Text Text;
 
    /// <summary>
    /// Sets text
    /// </summary>
    public void Set(string text)
    {
        Text.text = text;
    }
}
}
