/*
 * Keeps player settings as one integer per Settings.Id and stores them in a zip archive under
 * Game.SavePath. The archive holds settings.json plus optional keyboard, mouse and gamepad map
 * JSON. Load reads the archive, fills missing ids from the settings panel defaults via
 * AddDefaults, and applies the result; Save writes the archive and then reapplies the values.
 * UpdateGameFromSetings pushes the values into audio, screen mode and resolution, vsync, frame
 * rate and the text language. Values changed through SetSettingInt take effect only once Save or
 * UpdateGameFromSetings runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// This container class stores all player settings
    /// </summary>
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// The numbers are explicit and not in declaration order. Unity stores enum fields such as
        /// SettingsItem.id as their integer, so renumbering a member would point existing assets at
        /// a different setting.
        /// </summary>
        public enum Id
        {
            Language = 18,
            DominantHand = 0,
            Pronoun = 1,
            SoundVolume = 2,
            MusicVolume = 3,
            Fullscreen = 4,
            TextSpeed = 5,
            TextAutoProgress = 6,
            TextAnimations = 8,
            Font = 16,
            TextSize = 9,
            TypewriterEffect = 17,
            ScreenResolution = 10,
            Vsync = 14,
            Framerate = 15,
            Vibration = 7,
            PreferredInput = 11,
            CursorSensitivity = 12,
            ScrollSensitivity = 13
        }

        public enum PronounEnum
        {
            She,
            He,
            They
        }

        public class InputSetting
        {
            public string action;
            public string input;
        }

        [Serializable]
        public class DictIdInt : Dictionary<Id, int>
        {
        }

        public static readonly string SettingsFilename = "settings.sav";
        
        public DictIdInt Values;

        /// <summary>
        /// Left out of settings.json; Save writes these as separate archive entries instead.
        /// </summary>
        [JsonIgnore] public string KeyboardMapJson;
        [JsonIgnore] public string MouseMapJson;
        [JsonIgnore] public string GamepadMapJson;
        
        /// <summary>
        /// A missing Pronoun value reads as -1, which casts to none of the named members.
        /// </summary>
        public PronounEnum Pronoun => (PronounEnum)GetSettingInt(Id.Pronoun);

        public void Save(bool updateScreen = false)
        {
            // Serialized outside the try, so an exception from the serializer is not caught here.
            var jsonSettings = JsonConvert.SerializeObject(this, Formatting.Indented);
            
            try
            {
                string path = Path.Combine(Game.SavePath, SettingsFilename);
                // ZipFile.Open in Create mode throws if the file already exists, so the old
                // archive is removed first.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry("settings.json", CompressionLevel.Fastest).Open()))
                    {
                        writer.Write(jsonSettings);
                    }

                    // A null or empty map gets no entry, so Load reads it back as null.
                    TrySaveControlsMapToArchive(archive, "keyboard.json", KeyboardMapJson);
                    TrySaveControlsMapToArchive(archive, "mouse.json", MouseMapJson);
                    TrySaveControlsMapToArchive(archive, "gamepad.json", GamepadMapJson);
                }

                Debug.Log("Saved " + SettingsFilename);
            }
            catch (Exception err)
            {
                Debug.LogWarning("Couldn't save settings! " + err);
            }

            // Runs even when writing failed, so the in-memory values still take effect.
            UpdateGameFromSetings(updateScreen);
        }

        void TrySaveControlsMapToArchive(ZipArchive archive, string filename, string json)
        {
            if (string.IsNullOrEmpty(json))
                return;
            
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(filename, CompressionLevel.Fastest).Open()))
            {
                writer.Write(json);
            }
        }
        
        public static Settings Load()
        {
            // Starts from an empty instance. If reading fails before deserialization, this
            // instance, with null Values, is the one kept.
            Settings settings = new Settings();
            var jsonSettingsPath = Path.Combine(Game.SavePath, SettingsFilename);
            if (File.Exists(jsonSettingsPath) )
            {
                try
                {
                    string jsonSettings = null;
                    using (ZipArchive archive = ZipFile.Open(jsonSettingsPath, ZipArchiveMode.Read))
                    {
                        // A missing settings.json entry makes GetEntry return null; the exception
                        // that follows lands in the catch below.
                        using (StreamReader reader = new StreamReader(archive.GetEntry("settings.json").Open()))
                        {
                            jsonSettings = reader.ReadToEnd();
                        }

                        settings = JsonConvert.DeserializeObject<Settings>(jsonSettings);
                        
                        settings.KeyboardMapJson = TryLoadControlsMapFromArchive(archive, "keyboard.json");
                        settings.MouseMapJson = TryLoadControlsMapFromArchive(archive, "mouse.json");
                        settings.GamepadMapJson = TryLoadControlsMapFromArchive(archive, "gamepad.json");
                        
                    }

                    // Defaults must be in place before applying, because UpdateGameFromSetings
                    // reads ids such as Language and ScreenResolution that an older file may lack.
                    settings.AddDefaults();
                    settings.UpdateGameFromSetings(true);
                }
                catch (Exception e)
                {
                    Debug.Log("Settings load error: " + e);
                }
            }

            // Covers a missing file, a failed load, or JSON without Values. Defaults are then
            // added a second time, which only fills gaps.
            if (settings.Values == null)
            {
                settings.Values = new DictIdInt();
            }

            settings.AddDefaults();
            return settings;
        }

        static string TryLoadControlsMapFromArchive(ZipArchive archive, string filename)
        {
            var entry = archive.GetEntry(filename);
            if (entry == null)
                return null;
            
            using (var stream = new StreamReader(entry.Open()))
            {
                return stream.ReadToEnd();
            }
        }

        /// <summary>
        /// Adds defaults for every setting item that is doesn't exists yet.
        /// </summary>
        public void AddDefaults()
        {
            // Panel items supply the full list of ids. Duplicate ids are skipped by the
            // ContainsKey check. A defaultValue that is not an integer makes int.Parse throw, even
            // for ScreenResolution.
            var settingsItems = Game.UI.Settings.SettingsData.Items;
            for (int i = 0; i < settingsItems.Count; i++)
            {
                var item = settingsItems[i];
                if (!Values.ContainsKey(item.id))
                {
                    int val = int.Parse(item.defaultValue);
                    // The parsed default is replaced by the index of the current resolution, which
                    // is -1 when that resolution is not in the list.
                    if (item.id == Id.ScreenResolution)
                    {
                        val = GetCurrentResolutionIndex();
                    }
                    
                    Values.Add(item.id, val);
                }
            }
        }

        public static Resolution[] GetScreenResolutions() => Screen.resolutions;
        
        private int GetCurrentResolutionIndex()
        {
            var resolutionsList = new List<Resolution>();
            var resolutions = Melnelin.Settings.GetScreenResolutions();
            if (resolutions != null)
            {
                resolutionsList.AddRange(resolutions);
            }

            return resolutionsList.IndexOf(Screen.currentResolution);
        }
        
        /// <summary>
        /// Needs to be call everytime when we save some settings values
        /// </summary>
        public void UpdateGameFromSetings(bool updateScreen)
        {
            if (Game.Audio)
            {
                Game.Audio.UpdateFromSettings();
            }

            // A resolution is applied only for an index inside Screen.resolutions. Otherwise only
            // the fullscreen mode changes; this is the path taken for -1 or for an index past the
            // current display's list.
            if (updateScreen)
            {
                var mode = GetSettingBool(Id.Fullscreen) ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
                var resolutionIndex = GetSettingInt(Id.ScreenResolution);
                var resolutions = GetScreenResolutions();
                if (resolutions != null && resolutionIndex >= 0 && resolutionIndex < resolutions.Length)
                {
                    var resolution = resolutions[resolutionIndex];
                    Screen.SetResolution(resolution.width, resolution.height, mode, resolution.refreshRate);
                }
                else
                {
                    Screen.fullScreenMode = mode;
                }
            }

            Game.Vsync = GetSettingBool(Id.Vsync);
            Game.HiFrameRate = GetSettingBool(Id.Framerate);

            // The Language value is an index into the non-null entries of the languages list, not
            // a Language enum number; for example, 0 selects the first configured language. An
            // index outside that list throws.
            var language = Game.Text.languages.FindAll(x => x != null).ConvertAll(x => x.language)[GetSettingInt(Id.Language)];
            Game.Text.SetCurrentLanguage(language);
        }

        /// <summary>
        /// -1 means the id has no stored value.
        /// </summary>
        public int GetSettingInt(Id id) => Values.ContainsKey(id) ? Values[id] : -1;

        /// <summary>
        /// True only for a stored 1; any other number, or a missing id, reads as false.
        /// </summary>
        public bool GetSettingBool(Id id) => Values.ContainsKey(id) && Values[id] == 1;

        /// <summary>
        /// Only changes memory. Nothing is saved or applied until Save or UpdateGameFromSetings
        /// runs.
        /// </summary>
        public void SetSettingInt(Id id, int value)
        {
            if (!Values.ContainsKey(id))
            {
                Values.Add(id, value);
            }
            else
            {
                Values[id] = value;
            }
        }

        /// <summary>
        /// Check controls even created? Checks Keyboard + Mouse control maps or Game Controller maps
        /// </summary>
        public bool HasControlMaps(bool keyboardMouse) => keyboardMouse ? !string.IsNullOrEmpty(KeyboardMapJson) || !string.IsNullOrEmpty(MouseMapJson) : !string.IsNullOrEmpty(GamepadMapJson);
    }
}
