/*
 * At Start, places the left and right panels Offset units in from each side edge of the canvas,
 * vertically centred; a 1920 wide canvas puts them at -885 and 885.
 */
using UnityEngine;
using UnityFramework;
using UnityFramework.ApplicationServices;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Level
{
    public class TopPanel : ApplicationScript<GameApplication, GameManager>
    {
        private const float Offset = 75f;

        public Canvas Canvas;
        public RectTransform LeftPanel;
        public RectTransform RightPanel;

        private void Start()
        {
            var canvasSize = Canvas.transform.RectTransform().sizeDelta;
            LeftPanel.localPosition = new Vector2(-canvasSize.x/2 + Offset, 0);
            RightPanel.localPosition = new Vector2(canvasSize.x/2 - Offset, 0);
        }
    }
}
