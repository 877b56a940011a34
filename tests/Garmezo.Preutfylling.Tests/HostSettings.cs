using System.Configuration;

namespace Garmezo.Preutfylling.Tests
{
    /// <summary>
    /// Hands the library its settings from this run's App.config (applicationSettings), as the host's config
    /// hands them; Mono's settings provider does not find the config of a test run, which has no entry assembly.
    /// </summary>
    public static class HostSettings
    {
        public static void Apply()
        {
            var type = typeof(Helper).Assembly.GetType("Garmezo.Preutfylling.Properties.Settings");
            var settings = (ApplicationSettingsBase)type.GetProperty("Default").GetValue(null);
            // The section is named "applicationSettings/" plus the settings class's full name.
            // Each value is handed over as the text of its serialized XML.
            var section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/" + type.FullName);
            foreach (SettingElement setting in section.Settings)
                settings[setting.Name] = setting.Value.ValueXml.InnerText;
        }
    }
}
