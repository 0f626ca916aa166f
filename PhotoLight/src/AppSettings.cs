using System.IO.IsolatedStorage;

namespace PhotoLight
{
    /// <summary>The app's settings, read from IsolatedStorageSettings, each with its default.</summary>
    public class AppSettings
    {
        private readonly IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>Puts the tools on the left; off by default.</summary>
        public bool LeftHandSetting
        {
            get { return Get("LeftHandSetting", false); }
        }

        /// <summary>Decodes photos with the platform's decoder; off by default.</summary>
        public bool PerformanceSetting
        {
            get { return Get("PerformanceSetting", false); }
        }

        /// <summary>Draws 3x3 guides in the crop frame; on by default.</summary>
        public bool CroppingGridSetting
        {
            get { return Get("CroppingGridSetting", true); }
        }

        private bool Get(string key, bool defaultValue)
        {
            return settings.Contains(key) ? (bool)settings[key] : defaultValue;
        }
    }
}
