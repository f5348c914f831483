/*
 * Holds public references to an extra-weapon button's Image and Text components.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Level
{
    public class ExtraWeaponButton : MonoBehaviour
    {
        public Image Image;
        public Text Text;
    }
}
