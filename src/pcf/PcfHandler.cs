/*
 * Reads, writes and removes named configuration macros across a list of cfg files kept in the
 * folder of the file the handler was built for, passing the file work to ConfigurationFileManager.
 */
using System.IO;
using System.Collections.Generic;

using Bentley.Plant.Core.Utilities;
using Bentley.Plant.Core.ConfigManager;

namespace Bentley.OpenPlant.BridgeFormats.pcf
{
    public class PcfHandler : ini.IniFileBase
    {
        #region Initialization

        private ConfigurationFileManager    _configManager;

        private string                      _orthographicsPath;
        private List<string>                _cfgFiles;

        public PcfHandler(string pcf, List<string> cfgFiles)
        {
            this._configManager        = new ConfigurationFileManager();
            // The absolute folder ends with a separator so cfg names can be appended directly; for
            // proj\a.cfg, a cfg named b.cfg resolves to the full path of proj\b.cfg.
            this._orthographicsPath    = Path.GetDirectoryName(Path.GetFullPath(pcf)) + Path.DirectorySeparatorChar;
            this._cfgFiles             = cfgFiles;

            PlantBaseUtilities  plantBaseUtil   = (PlantBaseUtilities)OPOMUtilities.Instance;
            string              programPath     = plantBaseUtil.GetProgramPath();
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Searches the cfg files in list order and returns the first value found; a macro that
        /// none of them defines gives an empty string, not null.
        /// </summary>
        public string GetMacro(string macroName)
        {
            foreach (string cfgFile in this._cfgFiles)
            {
                string  value   = this._configManager.GetConfigurationVariable(string.Format("{0}{1}", _orthographicsPath, cfgFile), macroName);

                if (value != null)
                    return value;
            }
            return "";
        }

        /// <summary>
        /// Removes the macro from every cfg file in the list, not just the first one that holds it,
        /// and always returns 0.
        /// </summary>
        public int RemoveMacro(string macroName)
        {
            foreach (string cfgFile in this._cfgFiles)
                this._configManager.RemoveConfigurationVariable(string.Format("{0}{1}", _orthographicsPath, cfgFile), macroName);
            return 0;
        }

        /// <summary>
        /// Writes only to the one named file, so GetMacro can still return a different value when
        /// an earlier file in the list also defines the macro.
        /// </summary>
        public int UpdateMacro(string macroName, string value, string fileName)
        {
            return this._configManager.SetConfigurationVariable(string.Format("{0}{1}", _orthographicsPath, fileName), macroName, value);
        }
        #endregion
    }

}
