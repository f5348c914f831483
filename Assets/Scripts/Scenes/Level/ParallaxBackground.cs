/*
 * Shifts the water and three background layers sideways on each physics step according to how far
 * the ship is from the centre, each layer up to its own limit.
 */
using UnityEngine;
 
namespace Assets.Scripts.Scenes.Level
{
 
public class ParallaxBackground : UnityFramework.ApplicationScript<GameApplication>
{
    private const float WaterMovementLimit  = 115f;
    private const float Layer1MovementLimit = 10f;
    private const float Layer2MovementLimit = 35f;
    private const float Layer3MovementLimit = 60f;
    private const float Viewport            = 1280f;
 
    public Ship Ship;
    public RectTransform Water;
    public RectTransform Layer1;
    public RectTransform Layer2;
    public RectTransform Layer3;
 
    /// <summary>
    /// Process movement and parallax each frame
    /// </summary>
    private void FixedUpdate()
    {
        // An offset of 640 maps to 1, and Lerp clamps anything beyond it; for example, x = 320
        // gives 0.5, which moves the water 57.5 and layer 3 by 30 in the ship's direction.
        var angle   = Mathf.Abs(Ship.transform.localPosition.x) / 640;
        var move    = Ship.transform.localPosition.x > 0 ? 1f : -1f;
 
        var water   = Mathf.Lerp(0, WaterMovementLimit * move, angle);
        var layer1  = Mathf.Lerp(0, Layer1MovementLimit * move, angle);
        var layer2  = Mathf.Lerp(0, Layer2MovementLimit * move, angle);
        var layer3  = Mathf.Lerp(0, Layer3MovementLimit * move, angle);
 
        // Only x changes; each layer keeps its current y.
        Water.localPosition = new Vector3(water, Water.transform.localPosition.y);
        Layer1.localPosition = new Vector3(layer1, Layer1.transform.localPosition.y);
        Layer2.localPosition = new Vector3(layer2, Layer2.transform.localPosition.y);
        Layer3.localPosition = new Vector3(layer3, Layer3.transform.localPosition.y);
    }
}
}
