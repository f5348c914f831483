/*
 * AudioSources.Get maps each Music and Sound value to its AudioSource field, which is set in the
 * prefab. A value without a case throws, so a new enum member needs a new field and a new case
 * here.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    // The players of the game's music and sounds (prefab "Prefabs/AudioSources"): one AudioSource a Music and Sound value.
    public class AudioSources : MonoBehaviour
    {
        public AudioSource Intro;
        public AudioSource Level;

        public AudioSource ButtonClick;
        public AudioSource DialogSwishIn;
        public AudioSource DialogSwishOut;
        public AudioSource Error;

        public AudioSource Get(Music music)
        {
            switch (music)
            {
                case Music.Intro:
                    return Intro;
                case Music.Level:
                    return Level;
                default:
                    // Any Music value not handled here throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException("music");
            }
        }

        public AudioSource Get(Sound sound)
        {
            switch (sound)
            {
                case Sound.ButtonClick:
                    return ButtonClick;
                case Sound.DialogSwishIn:
                    return DialogSwishIn;
                case Sound.DialogSwishOut:
                    return DialogSwishOut;
                case Sound.Error:
                    return Error;
                default:
                    // Any Sound value not handled here throws, just as for Music.
                    throw new ArgumentOutOfRangeException("sound");
            }
        }
    }
}
