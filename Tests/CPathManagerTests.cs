/*
 * Tests how CPathManager finds folders and reads version.xml, using real folders created under the
 * test binaries' folder and its parent. The constructor creates tws_config for each test. Dispose
 * deletes tws_config, TWS_Web, TWS and the parent's TWS_Common, so the folders of one test do not
 * reach the next.
 */
using System;
using System.IO;
using DaldaTor;
using TWS_Constants;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Makes the tws folders under the test's application folder, and removes them.
    /// </summary>
    public class CPathManagerTests : IDisposable
    {
        /// <summary>
        /// TrimEnd drops the trailing separator of BaseDirectory, so GetDirectoryName gives the
        /// parent rather than the folder itself.
        /// </summary>
        private readonly string _app = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        private readonly string _parent;

        public CPathManagerTests()
        {
            _parent = Path.GetDirectoryName(_app);
            Directory.CreateDirectory(Path.Combine(_app, "tws_config"));
        }

        public void Dispose()
        {
            foreach (string dir in new[] { Path.Combine(_app, "tws_config"), Path.Combine(_app, "TWS_Web"), Path.Combine(_app, "TWS"), Path.Combine(_parent, "TWS_Common") })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
        }

        private void version(string xml)
        {
            File.WriteAllText(Path.Combine(_app, "tws_config", "version.xml"), xml);
        }

        [Fact]
        public void FoldersAreFoundInTheAppFolderItsWebFoldersOrAParent()
        {
            Directory.CreateDirectory(Path.Combine(_app, "TWS_Web", "tws_data"));
            Directory.CreateDirectory(Path.Combine(_app, "TWS", "TWS_Web", "tws_services"));
            Directory.CreateDirectory(Path.Combine(_parent, "TWS_Common"));

            // Paths are normalised before comparing: config sits in the app folder, data under
            // TWS_Web, services under TWS/TWS_Web, and the base is the parent holding TWS_Common.
            Assert.Equal(Path.Combine(_app, "tws_config"), Path.GetFullPath(CPathManager.GetConfigPath()));
            Assert.Equal(Path.Combine(_app, "TWS_Web", "tws_data"), Path.GetFullPath(CPathManager.GetDataPath()));
            Assert.Equal(Path.Combine(_app, "TWS", "TWS_Web", "tws_services"), Path.GetFullPath(CPathManager.GetServicesPath()));
            Assert.Equal(_parent, Path.GetFullPath(CPathManager.GetBasePath()));
        }

        [Fact]
        public void AFolderFoundNowhereThrows()
        {
            // With only tws_config present, the data and base folders are found nowhere and throw.
            Assert.Throws<CTwsException>(() => CPathManager.GetDataPath());
            Assert.Throws<CTwsException>(() => CPathManager.GetBasePath());
        }

        [Fact]
        public void VersionXmlGivesTheVariantVersionAndBuild()
        {
            // Before any version.xml is written, the variant is TWS, the version 4.1 and the build
            // empty.
            Assert.Equal(ETwsVariant.TWS, CPathManager.GetVariant());
            Assert.Equal("4.1", CPathManager.GetVersion());
            Assert.Equal("", CPathManager.GetBuildVersion());

            version("<version><variant>WelRalin</variant><global>5.2</global><build>77</build></version>");
            Assert.Equal(ETwsVariant.TWP, CPathManager.GetVariant());
            Assert.Equal("5.2", CPathManager.GetVersion());
            Assert.Equal("77", CPathManager.GetBuildVersion());

            // Any other variant text, a blank one or no variant element gives TWS, the fallback.
            foreach (string variant in new[] { "<variant>TELVIREX</variant>", "<variant> </variant>", "<variant>other</variant>", "" })
            {
                version("<version>" + variant + "</version>");
                Assert.Equal(ETwsVariant.TWS, CPathManager.GetVariant());
            }
        }
    }
}
