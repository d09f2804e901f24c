/*
 * Checks an ini file that has a same-named cfg and xml beside it, which IniFile.FromFile is
 * expected to open as an Ini2PcfFile. Its sections and keys come from the xml mapping, and its
 * values are macros read from and written to each section's cfg file. OpenMapped builds this setup
 * in a folder that belongs to the test. Each test changes values through the IniFile indexers and
 * methods and then compares the cfg text on disk. The last test saves and reloads an UpgradeXML
 * and checks that FromFile fails when only the cfg is present.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Xunit;
using Bentley.OpenPlant.BridgeFormats.ini;
using Bentley.OpenPlant.BridgeFormats.DOM;
using Bentley.OpenPlant.BridgeFormats.ini2pcf;

namespace Bentley.OpenPlant.BridgeFormats.Tests
{
    public class Ini2PcfFileTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own GUID folder; since
        /// FromFile caches by path, a shared path would return another test's instance.
        /// </summary>
        private readonly string _directory  = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private string IniPath
        {
            get { return Path.Combine(this._directory, "foo.ini"); }
        }

        private string Cfg(string name)
        {
            return File.ReadAllText(Path.Combine(this._directory, name));
        }

        /// <summary>
        /// foo.ini, foo.cfg and foo.xml with the sections Paths (paths.cfg) and Draw (draw.cfg).
        /// </summary>
        private IniFile OpenMapped()
        {
            // foo.ini stays empty; the sections and keys are expected from foo.xml, whose order
            // (Paths then Draw, Root then Data) the assertions rely on.
            File.WriteAllText(this.IniPath, "");
            File.WriteAllText(Path.Combine(this._directory, "foo.cfg"), "");
            File.WriteAllText(Path.Combine(this._directory, "foo.xml"),
                "<UpgradeXML><Section name=\"Paths\" cfg=\"paths.cfg\"><UpgradeEntry oldName=\"Root\" newName=\"ROOT_DIR\"/><UpgradeEntry oldName=\"Data\" newName=\"DATA_DIR\"/></Section>" +
                "<Section name=\"Draw\" cfg=\"draw.cfg\"><UpgradeEntry oldName=\"Scale\" newName=\"DRAW_SCALE\"/></Section></UpgradeXML>");
            // The '#' line survives every deletion below, and DATA_DIR has no spaces around '='
            // because Defines splits at the first '=' and trims the name.
            File.WriteAllText(Path.Combine(this._directory, "paths.cfg"), "# paths\nROOT_DIR = /srv/plant/\nDATA_DIR=$(ROOT_DIR)data/\n");
            File.WriteAllText(Path.Combine(this._directory, "draw.cfg"), "DRAW_SCALE = 1:50\n");
            return IniFile.FromFile(this.IniPath);
        }

        [Fact]
        public void FromFile_ReadsMappedSectionsWithMacroValues_AndAddsTheProgramFolderToPath()
        {
            // PATH is replaced and then restored around the open, so the appended program folder
            // can be checked exactly and does not leak into other tests.
            string  path    = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", "/Opt/Tools");
            IniFile ini     = OpenMapped();
            string  newPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", path);

            Assert.Equal("/Opt/Tools" + Path.PathSeparator + AppContext.BaseDirectory, newPath);

            Assert.IsType<Ini2PcfFile>(ini);
            Assert.Equal(new[] { "Paths", "Draw" }, ini.GetSectionNames());
            Assert.Equal(new[] { "Root", "Data" }, ini["Paths"].GetKeys());
            Assert.Equal("/srv/plant/", ini["Paths"]["Root"]);
            // The value is read as written, so $(ROOT_DIR) is expected to stay unexpanded.
            Assert.Equal("$(ROOT_DIR)data/", ini["Paths"]["Data"]);
            Assert.Equal("1:50", ini["Draw"]["Scale"]);
            Assert.Null(ini["Unknown"]);
        }

        [Fact]
        public void SettingAMappedKey_SetsTheMacroInItsCfgFile()
        {
            IniFile ini     = OpenMapped();

            ini["Draw"]["Scale"] = "1:20";

            Assert.Equal("1:20", ini["Draw"]["Scale"]);
            Assert.Equal("DRAW_SCALE = 1:20\n", Cfg("draw.cfg"));
            // RefreshFromFile rebuilds from disk, which shows the new value reached draw.cfg and
            // is not only held in memory.
            Assert.Equal("1:20", IniFile.RefreshFromFile(this.IniPath)["Draw"]["Scale"]);
            // Unmapped has no UpgradeEntry and so no macro name to set, so setting it is expected
            // to throw.
            Assert.Throws<KeyNotFoundException>(() => ini["Draw"]["Unmapped"] = "x");
        }

        [Fact]
        public void DeleteKeyClearElementsAndDeleteSection_RemoveTheMacros()
        {
            IniFile ini     = OpenMapped();

            Assert.True(ini["Paths"].DeleteKey("Root"));
            Assert.False(ini["Paths"].DeleteKey("Unknown"));
            // Only the ROOT_DIR line goes; RemoveConfigurationVariable keeps the comment and the
            // other definition.
            Assert.Equal("# paths\nDATA_DIR=$(ROOT_DIR)data/\n", Cfg("paths.cfg"));

            ini["Paths"].ClearElements();
            Assert.Equal("# paths\n", Cfg("paths.cfg"));

            Assert.True(ini.DeleteSection("Draw"));
            Assert.False(ini.DeleteSection("Unknown"));
            // Deleting Draw removes its only macro, and WriteAllLines with no lines leaves
            // draw.cfg empty.
            Assert.Equal("", Cfg("draw.cfg"));
            Assert.Equal(new[] { "Paths" }, ini.GetSectionNames());
        }

        [Fact]
        public void UpgradeXML_RoundTrips_AndIsRequiredBesideTheCfg()
        {
            string      xmlPath = Path.Combine(this._directory, "map.xml");
            UpgradeXML  mapping = new UpgradeXML();
            mapping.Sections    = new List<Section>();
            // B and C share b.cfg, so GetCfgs is expected to list each cfg once in first-seen
            // order: b.cfg, a.cfg.
            foreach (string[] s in new[] { new[] { "B", "b.cfg" }, new[] { "A", "a.cfg" }, new[] { "C", "b.cfg" } })
                mapping.Sections.Add(new Section { name = s[0], cfg = s[1], UpgradeEntry = { new UpgradeEntry { oldName = s[0] + "Old", newName = s[0] + "_NEW" } } });

            mapping.Save(xmlPath);
            UpgradeXML  loaded  = UpgradeXML.Load(xmlPath);

            Assert.Equal(new[] { "B", "A", "C" }, loaded.Sections.Select(s => s.name));
            Assert.Equal("C_NEW", loaded.Sections[2].UpgradeEntry.Single().newName);
            Assert.Equal(new[] { "b.cfg", "a.cfg" }, loaded.GetCfgs());

            File.WriteAllText(Path.Combine(this._directory, "bar.cfg"), "");
            // bar.cfg exists, but neither bar.ini nor bar.xml is present, and opening is expected
            // to throw FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => IniFile.FromFile(Path.Combine(this._directory, "bar.ini")));
        }
    }
}
