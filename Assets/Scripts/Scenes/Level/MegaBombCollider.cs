/*
 * Turns the mega bomb's growing blast circle into hits: each active submarine it touches accepts
 * the bomb, and each active rocket it touches explodes.
 */
using UnityEngine;
 
namespace Assets.Scripts.Scenes.Level
{
 
public class MegaBombCollider : MonoBehaviour
{
    public MegaBomb Bomb;
    public CircleCollider2D Collider;
 
    private void OnTriggerEnter2D(Collider2D coll)
    {
        OnTrigger(coll);
    }
 
    /// <summary>
    /// Exit is handled the same as enter, so a target is still hit when the trigger boundary moves
    /// off it as the radius grows.
    /// </summary>
    private void OnTriggerExit2D(Collider2D coll)
    {
        OnTrigger(coll);
    }
 
    private void OnTrigger(Collider2D coll)
    {
        // Damage the submarine bomb
        if (coll.gameObject.tag == "Submarine")
        {
            var submarine = coll.gameObject.GetComponent<Submarine>();
            if (submarine != null && submarine.Active)
                submarine.AcceptBomb(Bomb);
        }
 
        // Explode the rocket
        if (coll.gameObject.tag == "Rocket")
        {
            var rocket = coll.GetComponent<Rocket>();
            if (rocket == null || !rocket.Active)
                return;
            rocket.Explode();
        }
    }
}
}
