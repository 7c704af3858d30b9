/*
 * Checks the BaConfig accessors against an engine that holds every variable they read. Each
 * accessor returns the value of its variable, and ProductVersion reads WixBundleVersion. When the
 * variable is missing, or the engine is null, the accessor returns an empty string.
 */
using BaCommon.Config;
using WixToolset.Mba.Core;
using Xunit;

namespace BaCommon.Tests
{
    public class BaConfigTests
    {
        [Fact]
        public void AccessorsReadTheEngineVariablesAndGiveEmptyWhenMissing()
        {
            var engine = new Engine("EventUrl=http://127.0.0.1:1/ev/", "AppcastName=App", "ThankYouUrl=http://t/",
                "UninstallUrl=http://u/", "ApplicationFolderName=Folder", "WixBundleVersion=2.1.0", "InstallFolder=/opt/app");

            Assert.Equal("http://127.0.0.1:1/ev/", BaConfig.EventUrl(engine));
            Assert.Equal("App", BaConfig.AppcastName(engine));
            Assert.Equal("http://t/", BaConfig.ThankYouUrl(engine));
            Assert.Equal("http://u/", BaConfig.UninstallUrl(engine));
            Assert.Equal("Folder", BaConfig.ApplicationFolderName(engine));
            Assert.Equal("2.1.0", BaConfig.ProductVersion(engine));
            Assert.Equal("/opt/app", BaConfig.InstallFolder(engine));

            // Engine.GetVariableString throws KeyNotFoundException for the absent EventUrl, so
            // this "" shows the accessor does not let that exception out.
            Assert.Equal("", BaConfig.EventUrl(new Engine("AppcastName=App")));
            // A null engine gives "" as well, not a NullReferenceException.
            Assert.Equal("", BaConfig.InstallFolder(null));
        }
    }
}
