/*
 * Maps the old key names of one upgrade XML section onto configuration macros. Each PcfElement
 * pairs an old key with its new macro name and the macro's current value, which is read through
 * the shared PcfHandler. Lookups use the old name, while sets and deletes reach the cfg files
 * under the new name, so callers address keys by their old names while the cfg files store the new
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Bentley.OpenPlant.BridgeFormats.ini;
using Bentley.OpenPlant.BridgeFormats.DOM;


namespace Bentley.OpenPlant.BridgeFormats.pcf
{
    public class PcfSection : IniFileSection
    {
        #region Initialization

        private Section     _section;
        private PcfHandler  _pcfHandler;

        /// <summary>
        /// The base constructor runs LoadAllElements before _section is assigned, so the override
        /// returns 0 there; the second call, made after both fields are set, does the real load.
        /// FilePath becomes the section's cfg name.
        /// </summary>
        public PcfSection(Section section, PcfHandler pcfHandler) : base(section.name, section.cfg)
        {
            this._section       = section;
            this._pcfHandler    = pcfHandler;

            LoadAllElements();
        }

        protected override int LoadAllElements()
        {
            if (this._section == null)
                return 0;

            this._iniFileElements.Clear();

            // Creates one element per XML entry, keyed by oldName. A repeated oldName makes Add
            // throw, and a macro that is not set gets an empty value.
            foreach (UpgradeEntry entry in _section.UpgradeEntry)
            {
                try
                {
                    string  value   = this._pcfHandler.GetMacro(entry.newName);

                    // oldName --> key
                    _iniFileElements.Add(entry.oldName, new PcfElement(entry.oldName, entry.newName, value, string.Format("{0} = {1}", entry.oldName, value), FilePath));

                } catch (Exception e)
                {
                    throw e;
                }
            }
     
            return this._iniFileElements.Count;
        }
        #endregion

        /// <summary>
        /// Removes the macro from every cfg file by its new name, then drops the element; nothing
        /// is written to a profile file.
        /// </summary>
        public override bool DeleteKey(string key)
        {
            IniFileElement  iniElement  = null;

            if (!this._iniFileElements.TryGetValue(key, out iniElement))
            {
                // no element with the input key is found
                return false;
            }

            // remove the corresponding macro in cfg file
            this._pcfHandler.RemoveMacro((iniElement as PcfElement).NewKey);

            return this._iniFileElements.Remove(key);
        }

        /// <summary>
        /// Removes each element's macro from the cfg files by its new name, then empties the
        /// dictionary once enumeration has finished.
        /// </summary>
        public override void ClearElements()
        {
            IniFileElement  iniElement  = null;

            for (Dictionary<string, IniFileElement>.KeyCollection.Enumerator e = _iniFileElements.Keys.GetEnumerator(); e.MoveNext();)
            {
                string  key = e.Current;

                iniElement  = null;
                this._iniFileElements.TryGetValue(key, out iniElement);
                if (iniElement != null)
                {
                    // remove the corresponding macro in cfg file
                    this._pcfHandler.RemoveMacro((iniElement as PcfElement).NewKey);
                }
            }

            _iniFileElements.Clear();
        }

        public override string this[string key]
        {
            get
            {
                IniFileElement  iniElement  = null;

                this._iniFileElements.TryGetValue(key, out iniElement);

                return ((iniElement == null) ? string.Empty : iniElement.Value);
            }
            // A set needs a key loaded from the upgrade XML, because reading an absent key through
            // the Dictionary indexer throws KeyNotFoundException.
            set
            {
                if (this._iniFileElements[key] == null)
                {
                    Debug.Assert(this._iniFileElements[key] != null, string.Format("Specified Section: {0}, Key:{1} not found in upgrade xml, add it", this._section.name, key));
                }

                // The macro is written under its new name to the file the element names. A new
                // element with the same names and the new value then replaces the old one, so
                // later reads see the value without reading the cfg again.
                PcfElement newElement = this._iniFileElements[key] as PcfElement;

                // apply the value through the pcf handler
                this._pcfHandler.UpdateMacro(newElement.NewKey, value, newElement.FileName);
 
                // newElement will replace the existing element in _iniFileElements
                this._iniFileElements[key] = new PcfElement(newElement.Key, newElement.NewKey, value, string.Format("{0} = {1}", newElement.Key, value), newElement.FilePath);
            }
        }
    }

    /// <summary>
    /// Key holds the old name used for lookups, and NewKey holds the macro name used in the cfg
    /// files.
    /// </summary>
    public class PcfElement : IniFileElement
    {
        private string  _newKey;

        public string NewKey
        {
            get { return this._newKey; }
        }

        public PcfElement(string key, string newKey, string value, string content, string filePath) : base(key, value, content, filePath)
        {
            this._newKey = newKey;
        }
    }
}
