/*
 * Shows an integer score in a UI Text, starting at "0" and replaced by each Set call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Level
{
    public class Score : MonoBehaviour
    {
        public Text Text;

        public void Set(Int32 value)
        {
            Text.text = value.ToString();
        }

        private void Start()
        {
            Text.text = "0";
        }
    }
}
