/*
 * Development variant of GameApplication that starts straight in a chosen level: Load builds that
 * level, starts the ship and enemies and applies inspector debug switches before the normal load,
 * Loaded only hides the splash screen, and Update applies the time scale on every frame.
 */
using Assets.Scripts.Scenes.Level;
using UnityEngine;

namespace Assets.Scripts
{
    public class GameApplicationStandalone : GameApplication
    {
        private bool _started;
        public float TimeScale = 1f;
        public int Level = 1;
        public bool ShipImmortality;

        public bool DisableTimeOfDay;
        public Ship Ship;
        public LevelEnemies Enemies;
        public TimeOfDay TimeOfDay;

        protected override void Load()
        {
            Camera.gameObject.AddComponent<AudioListener>();

            GameManager gameManager = (GameManager)base.GameManager;
            gameManager.InitLevel(Level);

            if (gameManager.LevelManager != null)
            {
                gameManager.LevelManager.Ship.StartEngine();
                gameManager.LevelManager.Enemies.Enabled = true;
            }

            // Immortality works by turning off the assigned ship's BoxCollider2D.
            if (Ship != null && ShipImmortality)
            {
                BoxCollider2D collider = Ship.GetComponent<BoxCollider2D>();
                collider.enabled = false;
            }

            if (DisableTimeOfDay)
            {
                this.TimeOfDay.gameObject.SetActive(false);
            }

            // The base load runs last, after the level is set up.
            base.Load();
        }

        protected override void Loaded()
        {
            // Replaces the base Loaded, so the intro scene, music and Google Play start are
            // skipped.
            SplashScreen.Hide();
        }

        private void Update()
        {
            // Applied every frame so inspector changes to TimeScale take effect live; Enemies and
            // Ship are started once, on the first frame.
            Time.timeScale = TimeScale;

            if (!_started)
            {
                _started = true;

                if (Enemies != null)
                {
                    Enemies.Enabled = true;
                }

                if (Ship != null)
                {
                    Ship.StartEngine();
                }
            }
        }
    }
}
