/*
 * Checks IniFile on plain ini text with no cfg mapping: parsing of sections, keys and values, and
 * caching of one instance per path. Setting a value, deleting a key, clearing a section or
 * deleting a section is each expected to rewrite the file at once. RefreshFromFile replaces the
 * cached instance, and JustFromFile reads without the cache. WriteIni puts every file at test.ini
 * in the test's own GUID folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Bentley.OpenPlant.BridgeFormats.ini;

// IniFile keeps a static, unsynchronized cache of the files it opened.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bentley.OpenPlant.BridgeFormats.Tests
{
    public class IniFileTests
    {
        private readonly string _directory  = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private string WriteIni(string text)
        {
            string  path    = Path.Combine(this._directory, "test.ini");

            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FromFile_ReadsSectionsKeysAndValues_AndCachesByPath()
        {
            // The ';' line is skipped even though it holds '=', and "Root = /srv/x" is expected to
            // trim to "/srv/x".
            string  path    = WriteIni("[Paths]\n; comment=ignored\nRoot = /srv/x\nData=/srv/data\n\n[Draw]\nScale=1:50\n");

            IniFile ini     = IniFile.FromFile(path);

            Assert.Equal(new[] { "Paths", "Draw" }, ini.GetSectionNames());
            Assert.Equal(new[] { "Paths", "Draw" }, ini.sections.Select(s => s.Name));
            Assert.Equal(new[] { "Root", "Data" }, ini["Paths"].GetKeys());
            Assert.Equal("/srv/x", ini["Paths"]["Root"]);
            Assert.Equal("1:50", ini["Draw"].elements.Single().Value);
            // A missing key in an existing section reads as "", not null.
            Assert.Equal("", ini["Paths"]["Missing"]);
            Assert.Same(ini, IniFile.FromFile(path));
        }

        [Fact]
        public void FromFile_KeepsValuesHoldingEquals_AndTheFirstOfARepeatedKeyOrSection()
        {
            // The first '=' splits key from value, so Conn gets "Server=db;User=me". The second
            // Conn and the second [Db] header are expected to be ignored.
            string  path    = WriteIni("[Db]\nConn=Server=db;User=me\nConn=other\n[Db]\nPort=5432\n");

            IniFile ini     = IniFile.FromFile(path);

            Assert.Equal(new[] { "Db" }, ini.GetSectionNames());
            Assert.Equal("Server=db;User=me", ini["Db"]["Conn"]);
        }

        [Fact]
        public void SettingAValue_WritesTheFile_ForExistingAndNewKeysAndSections()
        {
            string  path    = WriteIni("[Paths]\nRoot=/srv/x\n\n[Draw]\nScale=1:50\n");
            IniFile ini     = IniFile.FromFile(path);

            ini["Paths"]["Root"] = "/srv/y";
            ini["Paths"]["Extra"] = "e";
            ini["New"]["Key"] = "v1";

            // Root is replaced in place, and Extra is inserted after Paths' last key, before the
            // blank line. New is appended at the end with no blank line before it.
            Assert.Equal("[Paths]\nRoot=/srv/y\nExtra=e\n\n[Draw]\nScale=1:50\n[New]\nKey=v1\n", File.ReadAllText(path));
            // JustFromFile reads from disk, confirming the write.
            Assert.Equal("v1", IniFile.JustFromFile(path)["New"]["Key"]);
        }

        [Fact]
        public void DeleteKeyAndClearElements_RemoveKeysFromTheFile()
        {
            string  path    = WriteIni("[Paths]\nRoot=/srv/x\nData=/srv/data\n[Draw]\nScale=1:50\nPen=2\n");
            IniFile ini     = IniFile.FromFile(path);

            Assert.True(ini["Paths"].DeleteKey("Root"));
            Assert.False(ini["Paths"].DeleteKey("Unknown"));
            ini["Draw"].ClearElements();

            Assert.Empty(ini["Draw"].elements);
            // A cleared section keeps its header line.
            Assert.Equal("[Paths]\nData=/srv/data\n[Draw]\n", File.ReadAllText(path));
        }

        [Fact]
        public void DeleteSection_RemovesTheSectionFromTheFile()
        {
            string  path    = WriteIni("[Paths]\nRoot=/srv/x\n[Draw]\nScale=1:50\n");
            IniFile ini     = IniFile.FromFile(path);

            Assert.True(ini.DeleteSection("Paths"));
            Assert.False(ini.DeleteSection("Unknown"));

            // On IniFile, GetKeys yields section names.
            Assert.Equal(new[] { "Draw" }, ini.GetKeys());
            Assert.Equal("[Draw]\nScale=1:50\n", File.ReadAllText(path));
        }

        [Fact]
        public void RefreshFromFile_RebuildsTheCachedInstance()
        {
            string  path    = WriteIni("[Paths]\nRoot=/srv/x\n");
            IniFile ini     = IniFile.FromFile(path);

            File.WriteAllText(path, "[Paths]\nRoot=/srv/z\n[Draw]\nScale=1:20\n");
            IniFile fresh   = IniFile.RefreshFromFile(path);

            // The refreshed instance replaces the cached one, so a later FromFile returns it.
            Assert.NotSame(ini, fresh);
            Assert.Same(fresh, IniFile.FromFile(path));
            Assert.Equal("/srv/z", fresh["Paths"]["Root"]);
            Assert.Equal("1:20", fresh["Draw"]["Scale"]);
        }

        [Fact]
        public void JustFromFile_ReadsTheIniItself_BesideACfg()
        {
            string  path    = WriteIni("[Paths]\nRoot=/srv/x\n");
            // Unlike FromFile, JustFromFile is expected to ignore the cfg beside the ini, return a
            // plain IniFile, and build a new instance on each call.
            File.WriteAllText(Path.Combine(this._directory, "test.cfg"), "");

            IniFile ini     = IniFile.JustFromFile(path);

            Assert.IsType<IniFile>(ini);
            Assert.Equal("/srv/x", ini["Paths"]["Root"]);
            Assert.NotSame(ini, IniFile.JustFromFile(path));
        }
    }
}
