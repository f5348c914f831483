using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    // A horizontal bar (health, shield, score...): its Fill image is scaled along x to value / max.
    public class BarController : MonoBehaviour
    {
        public Image Fill;

        public void Set(float value, float max)
        {
            // A zero or negative max empties the bar instead of dividing by it; 30 of 120 gives
            // 0.25.
            var ratio = max > 0f ? Mathf.Clamp(value / max, 0f, 1f) : 0f;
            var scale = Fill.transform.localScale;
            Fill.transform.localScale = new Vector3(ratio, scale.y, scale.z);
        }
    }
}
