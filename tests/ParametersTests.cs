/*
 * Writes a padded setting into the executable's own config file, then checks that GetConfig trims
 * it and returns the default for an absent key.
 */
using System.Configuration;
using Xunit;

namespace TeachMidDll.Tests
{
    public class ParametersTests
    {
        [Fact]
        public void GetConfigTrimsASetValueAndDefaultsAMissingKey()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("TrimCheck");
            config.AppSettings.Settings.Add("TrimCheck", "  42 ");
            config.Save();
            // Without the refresh, the cached section would not show the saved key.
            ConfigurationManager.RefreshSection("appSettings");

            Assert.Equal("42", Parameters.GetConfig("TrimCheck", "7"));
            Assert.Equal("7", Parameters.GetConfig("NoSuchKey", "7"));
        }
    }
}
