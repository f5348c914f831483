/*
 * Opens the application's pause dialog whenever OnClick is called.
 */
using UnityEngine;
using UnityFramework;
 
namespace Assets.Scripts.Scenes.Level
{
 
public class PauseButton : UnityFramework.ApplicationScript<GameApplication>
{
    public void OnClick()
    {
        Application.PauseDialog.Show();
    }
}
}
