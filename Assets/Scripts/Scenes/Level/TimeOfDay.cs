/*
 * Tints the level scene for a given minute of the day. Water, sky, the top panel and its texts
 * blend between day and night colours, while clouds and stars fade in opposite directions. Start
 * picks the minute once, from the device clock in Auto mode or at random otherwise, and
 * FixedUpdate reapplies it whenever the public Time field changes. ApplyTime clamps the minute and
 * places it in a sunrise, day, sunset or night band, and each blend follows how far through its
 * band the minute is. Colors holds the day and night pairs parsed in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.ApplicationServices;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Level
{
    public class TimeOfDay : ApplicationScript<GameApplication, GameManager>
    {
        /// <summary>
        /// Band edges in minutes since midnight; 24*60 = 1440 is also the upper clamp.
        /// </summary>
        private const int H5Minutes = 5*60;
        private const int H7Minutes = 7*60;
        private const int H9Minutes = 9*60;
        private const int H18Minutes = 18*60;
        private const int H20Minutes = 20*60;
        private const int H22Minutes = 22*60;
        private const int H24Minutes = 24*60;


        private Colors _waterColors;
        private Colors _waterMiddlewareColors;
        private Colors _skyColors;
        private Colors _skySunriseColors;
        private Colors _skySunsetColors;
        private Colors _topPanelColors;
        private Colors _topPanelTextColors;

        public Clouds Clouds;

        public Image Water;
        public Image WaterMiddleware;

        public Image Sky;

        public Stars Stars;

        public Image TopPanel;
        public Text TopPanelLevel;
        public Text TopPanelEnemies;
        public Text TopPanelScore;

        public bool Enabled = true;

        /// <summary>
        /// _time holds the last value of Time that was applied, and both start at 0. A nonzero Time
        /// set on the component therefore overrides the minute chosen in Start at the first fixed
        /// step.
        /// </summary>
        private int _time;
        public int Time;

        private void Awake()
        {
            _waterColors = new Colors(Color.white, "#9B9EA3FF".ToColor());
            _waterMiddlewareColors = new Colors(Color.white, "#A5B1C5FF".ToColor());

            _skyColors = new Colors(Color.white, "#455065FF".ToColor());
            // In the sunrise pair, the Night slot holds the 5:00 sky colour and the Day slot the
            // 7:00 one. Of the sunset pair, only the Day slot is read, as the 20:00 sky colour.
            _skySunriseColors = new Colors("#DAA950FF".ToColor(), "#455065FF".ToColor());
            _skySunsetColors = new Colors("#C1533AFF".ToColor(), "#455065FF".ToColor());

            _topPanelColors = new Colors(Color.white, "#2F2F2F8A".ToColor());
            _topPanelTextColors = new Colors("#181818FF".ToColor(), "#DDDDDDFF".ToColor());
        }

        private void Start()
        {
            if (Enabled)
            {
                switch (GameManager.Settings.TimeOfDay)
                {
                    case TimeOfDaySettings.Auto:
                        {
                            DateTime now = DateTime.Now;
                            // Auto uses the device's local clock, so 14:30 gives 870; any other
                            // setting draws a random minute from 0 up to, but not including, 1440.
                            int totalMinutes = now.Hour*60 + now.Minute;
                            ApplyTime(totalMinutes);
                        } break;
                    default:
                        {
                            int totalMinutes = UnityEngine.Random.Range(0, H24Minutes);
                            ApplyTime(totalMinutes);
                        } break;
                }
            }
        }

        private void FixedUpdate()
        {
            if (_time != Time)
            {
                _time = Time;
                ApplyTime(_time);
            }
        }

        public void ApplyTime(int timeMinutes)
        {
            // Out-of-range input is clamped, so -10 is treated as 0 and 2000 as 1440.
            int t = Mathf.Clamp(timeMinutes, 0, H24Minutes);
            if (t.IsWithin(H5Minutes, H9Minutes)) // Sunrise=DayTime
            {
                // Everything except the sky blends over the full four hours, so at 6:00 (360)
                // progress is 0.25. The sky blends in two steps of two hours each, so at 6:00 its
                // progress is 0.5 between the two sunrise colours.
                float progress = (t - H5Minutes)/(float) (H9Minutes - H5Minutes);

                Water.color = Color.Lerp(_waterColors.Night, _waterColors.Day, progress);
                WaterMiddleware.color = Color.Lerp(_waterMiddlewareColors.Night, _waterMiddlewareColors.Day, progress);

                Clouds.SetOpacity(progress);
                Stars.SetOpacity(Mathf.Lerp(1, 0, progress));

                TopPanel.color = Color.Lerp(_topPanelColors.Night, _topPanelColors.Day, progress);

                TopPanelLevel.color = Color.Lerp(_topPanelTextColors.Night, _topPanelTextColors.Day, progress);
                TopPanelEnemies.color = Color.Lerp(_topPanelTextColors.Night, _topPanelTextColors.Day, progress);
                TopPanelScore.color = Color.Lerp(_topPanelTextColors.Night, _topPanelTextColors.Day, progress);

                if (t.IsWithin(H5Minutes, H7Minutes))
                {
                    progress = (t - H5Minutes)/(float) (H7Minutes - H5Minutes);
                    Sky.color = Color.Lerp(_skySunriseColors.Night, _skySunriseColors.Day, progress);
                }
                else
                {
                    progress = (t - H7Minutes)/(float) (H9Minutes - H7Minutes);
                    Sky.color = Color.Lerp(_skySunriseColors.Day, _skyColors.Day, progress);
                }
            }
            else if (t.IsWithin(H9Minutes, H18Minutes)) // DayTime
            {
                Water.color = _waterColors.Day;
                WaterMiddleware.color = _waterMiddlewareColors.Day;

                Sky.color = _skyColors.Day;

                Clouds.SetOpacity(1);
                Stars.SetOpacity(0);

                TopPanel.color = _topPanelColors.Day;

                TopPanelLevel.color = _topPanelTextColors.Day;
                TopPanelEnemies.color = _topPanelTextColors.Day;
                TopPanelScore.color = _topPanelTextColors.Day;
            }
            else if (t.IsWithin(H18Minutes, H22Minutes)) // Sunset=NightTime
            {
                // This mirrors sunrise. At 21:00 (1260) the general progress toward night is 0.75,
                // and the sky, in its second step, is halfway from the sunset colour to the night
                // sky.
                var progress = (t - H18Minutes)/(float) (H22Minutes - H18Minutes);

                Water.color = Color.Lerp(_waterColors.Day, _waterColors.Night, progress);
                WaterMiddleware.color = Color.Lerp(_waterMiddlewareColors.Day, _waterMiddlewareColors.Night, progress);

                Clouds.SetOpacity(Mathf.Lerp(1, 0, progress));
                Stars.SetOpacity(progress);

                TopPanel.color = Color.Lerp(_topPanelColors.Day, _topPanelColors.Night, progress);

                TopPanelLevel.color = Color.Lerp(_topPanelTextColors.Day, _topPanelTextColors.Night, progress);
                TopPanelEnemies.color = Color.Lerp(_topPanelTextColors.Day, _topPanelTextColors.Night, progress);
                TopPanelScore.color = Color.Lerp(_topPanelTextColors.Day, _topPanelTextColors.Night, progress);

                if (t.IsWithin(H18Minutes, H20Minutes))
                {
                    progress = (t - H18Minutes)/(float) (H20Minutes - H18Minutes);
                    Sky.color = Color.Lerp(_skyColors.Day, _skySunsetColors.Day, progress);
                }
                else
                {
                    progress = (t - H20Minutes)/(float) (H22Minutes - H20Minutes);
                    Sky.color = Color.Lerp(_skySunsetColors.Day, _skyColors.Night, progress);
                }
            }
            else if (t.IsWithin(H22Minutes, H24Minutes) ||
                     t.IsWithin(0, H5Minutes)) // NightTime
            {
                Water.color = _waterColors.Night;
                WaterMiddleware.color = _waterMiddlewareColors.Night;

                Sky.color = _skyColors.Night;

                Clouds.SetOpacity(0);
                Stars.SetOpacity(1);

                TopPanel.color = _topPanelColors.Night;

                TopPanelLevel.color = _topPanelTextColors.Night;
                TopPanelEnemies.color = _topPanelTextColors.Night;
                TopPanelScore.color = _topPanelTextColors.Night;
            }
            else
            {
                Log.Warning("Unable to detect time of day");
            }
        }
    }

    class Colors
    {
        public Colors(Color day, Color night)
        {
            Day = day;
            Night = night;
        }

        public Color Day { get; set; }
        public Color Night { get; set; }
    }
}
