using System.Collections.Generic;

using Bentley.Plant.Core.Utilities;
using Bentley.Plant.Core.ConfigManager;

namespace Bentley.OpenPlant.BridgeFormats.pcf
{
    /// <summary>
    /// Bridge to configuration files through the configuration manager; built without a file path.
    /// </summary>
    public class PcfHandler : ini.IniFileBase
    {
        #region Initialization

        private ConfigurationFileManager    _configManager;

        private string                      _orthographicsPath;

        public PcfHandler(string pcf, List<string> cfgFiles)
        {
            this._configManager        = new ConfigurationFileManager();

            PlantBaseUtilities  plantBaseUtil   = (PlantBaseUtilities)OPOMUtilities.Instance;
            string              programPath     = plantBaseUtil.GetProgramPath();
        }

        #endregion

        #region Interfaces

        public string GetMacro(string macroName)
        {
            return "";
        }

        public int RemoveMacro(string macroName)
        {
            return 0;
        }

        public int UpdateMacro(string macroName, string value, string fileName)
        {
            // The target file is the orthographics path joined directly to fileName, with no
            // separator added.
            return this._configManager.SetConfigurationVariable(string.Format("{0}{1}", _orthographicsPath, fileName), macroName, value);
        }
        #endregion
    }

}
