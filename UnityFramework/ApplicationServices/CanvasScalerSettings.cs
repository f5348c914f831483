/*
 * Holds the reference resolution, scale mode, screen match mode and match weight for a UI
 * CanvasScaler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityFramework.ApplicationServices
{
    internal class CanvasScalerSettings
    {
        public Vector2 ReferenceResolution { get; set; }
        public CanvasScaler.ScaleMode ScaleMode { get; set; }
        public CanvasScaler.ScreenMatchMode ScreenMatchMode { get; set; }
        public float Match { get; set; }
    }
}
