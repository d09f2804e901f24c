/*
 * Presents a .cfg-based configuration as if it were a profile file: sections and keys come from
 * the upgrade XML beside the cfg, and values are read and written as configuration macros through
 * a PcfHandler. The constructor loads the XML and builds the handler; FromFile then calls the
 * overridden LoadAllSectionNames, which turns each XML section into a PcfSection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Bentley.Plant.Core.Utilities;

using Bentley.OpenPlant.BridgeFormats.ini;
using Bentley.OpenPlant.BridgeFormats.pcf;
using Bentley.OpenPlant.BridgeFormats.DOM;


namespace Bentley.OpenPlant.BridgeFormats.ini2pcf
{
    public class Ini2PcfFile : IniFile
    {
        #region Initialization

        private Bentley.OpenPlant.BridgeFormats.DOM.UpgradeXML   _upgradeXML;
        private Bentley.OpenPlant.BridgeFormats.pcf.PcfHandler   _pcfHandler;

        public Ini2PcfFile(string filePath) : base(filePath)
        {
            string  directory           = Path.GetDirectoryName(filePath); 
            string  fileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);
            string  xmlFilePath         = Path.Combine(directory, string.Format(@"{0}.xml", fileNameNoExtension));

            // For a cfg path dir\a.cfg the mapping is read from dir\a.xml; errors from a missing
            // or malformed XML file propagate out of the constructor.
            this._upgradeXML = UpgradeXML.Load(xmlFilePath);

            string  pathEnv     = Environment.GetEnvironmentVariable("PATH");
            string  pwPath      = ((PlantBaseUtilities)OPOMUtilities.Instance).GetProgramPath();

            // Compared in lower case so the program folder is appended to PATH only once per
            // process; PATH and the folder keep their case.
            if (!pathEnv.ToLower().Contains(pwPath.ToLower()))
            {
                pathEnv += (Path.PathSeparator + pwPath);
                Environment.SetEnvironmentVariable("PATH", pathEnv);
            }

            try
            {
                // The handler receives the distinct cfg names from the XML and resolves them
                // against this cfg's folder.
                this._pcfHandler = new Bentley.OpenPlant.BridgeFormats.pcf.PcfHandler(filePath, this._upgradeXML.GetCfgs());

            } catch (Exception e)
            {
                throw e;
            }
        }
        public Ini2PcfFile()
        {
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Builds one PcfSection per XML section, in document order, instead of querying the file;
        /// a section name repeated in the XML makes Add throw.
        /// </summary>
        protected override int LoadAllSectionNames()
        {
            this._iniSections.Clear();

            foreach (Section section in this._upgradeXML.Sections)
            {
                _iniSections.Add(section.name, new PcfSection(section, _pcfHandler));
            }

            return _iniSections.Count;
        }

        /// <summary>
        /// Removes each element's macro from the cfg files by its new name, then drops the section
        /// from memory; nothing is written to the profile file itself.
        /// </summary>
        public override bool DeleteSection(string sectionName)
        {
            IniFileSection  iniSection  = null;

            if (!this._iniSections.TryGetValue(sectionName, out iniSection))
            {
                // no section found in the ini file
                return false;
            }

            // remove all elements in this section from cfg files first...
            PcfSection  pcfSection  = iniSection as PcfSection;
            foreach (PcfElement element in pcfSection.elements)
            {
                this._pcfHandler.RemoveMacro(element.NewKey);
            }

            return this._iniSections.Remove(sectionName);
        }

        /// <summary>
        /// Unlike the base indexer, an unknown section name returns null instead of creating a
        /// section.
        /// </summary>
        public override IniFileSection this[string sectionName]
        {
            get
            {
                IniFileSection  iniSection  = null;

                this._iniSections.TryGetValue(sectionName, out iniSection);

                return iniSection;
            }
        }
        #endregion
    }
}
