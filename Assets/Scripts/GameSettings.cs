/*
 * Holds user settings (language, music, sound, time of day, graphics quality and control mode) and
 * raises one event per setting when its value actually changes. It converts to and from
 * GameSettingsDto, where every enum is stored as an Int32.
 */
using System;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Data;

namespace Assets.Scripts
{
    public class GameSettings : StateDtoWrapper<GameSettingsDto>
    {
        protected override string FileName { get { return "25046e29-7867-4d3b-9a85-2a4b56740409"; } }

        private Language _language;
        private Boolean _music;
        private Boolean _sound;
        private TimeOfDaySettings _timeOfDay;
        private GraphicsQuality _graphicsQuality;
        private ControlMode _controlMode;

        public event Action LanguageChanged;
        public event Action MusicChanged;
        public event Action SoundChanged;
        public event Action TimeOfDayChanged;
        public event Action GraphicsQualityChanged;
        public event Action ControlModeChanged;

        /// <summary>
        /// Each setter returns early when the new value equals the current one, so assigning the
        /// same value raises no event.
        /// </summary>
        public Language Language
        {
            get { return _language; }
            set
            {
                if (Equals(_language, value))
                    return;

                _language = value;
                NotifyLanguageChanged();
            }
        }

        public Boolean Music
        {
            get { return _music; }
            set
            {
                if (Equals(_music, value))
                    return;

                _music = value;
                NotifyMusicChanged();
            }
        }

        public Boolean Sound
        {
            get { return _sound; }
            set
            {
                if (Equals(_sound, value))
                    return;

                _sound = value;
                NotifySoundChanged();
            }
        }

        public TimeOfDaySettings TimeOfDay
        {
            get { return _timeOfDay; }
            set
            {
                if (Equals(_timeOfDay, value))
                    return;

                _timeOfDay = value;
                NotifyTimeOfDayChanged();
            }
        }

        public GraphicsQuality GraphicsQuality
        {
            get { return _graphicsQuality; }
            set
            {
                if (Equals(_graphicsQuality, value))
                    return;

                _graphicsQuality = value;
                NotifyGraphicsQualityChanged();
            }
        }

        public ControlMode ControlMode
        {
            get { return _controlMode; }
            set
            {
                if (Equals(_controlMode, value))
                    return;

                _controlMode = value;
                NotifyControlModeChanged();
            }
        }

        /// <summary>
        /// Goes through the property setters, so only values that differ from the current ones fire
        /// their events. The int to enum casts do not check range, so a stored number with no named
        /// member still becomes that enum value.
        /// </summary>
        public override void CopyFrom(GameSettingsDto source)
        {
            Language = (Language)source.Language;
            Music = source.Music;
            Sound = source.Sound;
            TimeOfDay = (TimeOfDaySettings)source.TimeOfDay;
            GraphicsQuality = (GraphicsQuality)source.GraphicsQuality;
            ControlMode = (ControlMode)source.ControlMode;
        }

        /// <summary>
        /// Enums are written as their underlying ints, matching the casts in CopyFrom.
        /// </summary>
        public override void CopyTo(GameSettingsDto destination)
        {
            destination.Language = (int)Language;
            destination.Music = Music;
            destination.Sound = Sound;
            destination.TimeOfDay = (int)TimeOfDay;
            destination.GraphicsQuality = (int)GraphicsQuality;
            destination.ControlMode = (int)ControlMode;
        }

        /// <summary>
        /// Writes the fields directly, skipping the setters' equality checks, and then raises every
        /// event. Listeners are notified even for settings that already had these defaults.
        /// </summary>
        public override void Reset()
        {
            Log.Warning("Reset GameSettings");
            _language = Language.English;
            _music = true;
            _sound = true;
            _timeOfDay = TimeOfDaySettings.Auto;
            _graphicsQuality = GraphicsQuality.Max;
            _controlMode = ControlMode.Buttons;
            NotifyChanged();
        }

        /// <summary>
        /// Same fixed order as the field declarations; each event fires exactly once.
        /// </summary>
        private void NotifyChanged()
        {
            NotifyLanguageChanged();
            NotifyMusicChanged();
            NotifySoundChanged();
            NotifyTimeOfDayChanged();
            NotifyGraphicsQualityChanged();
            NotifyControlModeChanged();
        }

        private void NotifyLanguageChanged()
        {
            // The delegate is read once into a local so the null test and the call see the same
            // subscriber list.
            var handler = LanguageChanged;
            if (handler != null)
                handler();
        }

        private void NotifyMusicChanged()
        {
            var handler = MusicChanged;
            if (handler != null)
                handler();
        }

        private void NotifySoundChanged()
        {
            var handler = SoundChanged;
            if (handler != null)
                handler();
        }

        private void NotifyTimeOfDayChanged()
        {
            var handler = TimeOfDayChanged;
            if (handler != null)
                handler();
        }

        private void NotifyGraphicsQualityChanged()
        {
            var handler = GraphicsQualityChanged;
            if (handler != null)
                handler();
        }

        private void NotifyControlModeChanged()
        {
            var handler = ControlModeChanged;
            if (handler != null)
                handler();
        }
    }

    /// <summary>
    /// Plain storage form of GameSettings, with enums kept as Int32 so the serializer deals only
    /// with primitive values.
    /// </summary>
    [Serializable]
    public class GameSettingsDto : IStateDto
    {
        public Int32 Language;
        public Boolean Music;
        public Boolean Sound;
        public Int32 TimeOfDay;
        public Int32 GraphicsQuality;
        public Int32 ControlMode;
    }
}
