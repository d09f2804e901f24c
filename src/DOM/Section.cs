using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Bentley.OpenPlant.BridgeFormats.DOM
{
    /// <summary>
    /// One section of the upgrade mapping XML: its name, the cfg file that keeps its macros and
    /// its entries.
    /// </summary>
    [Serializable]
    public class Section
    {
        [XmlAttribute]
        public string               name;
        [XmlAttribute]
        public string               cfg;
        [XmlElement]
        public List<UpgradeEntry>   UpgradeEntry    = new List<UpgradeEntry>();
    }

    /// <summary>
    /// Maps an old setting name to the new macro name that keeps its value.
    /// </summary>
    [Serializable]
    public class UpgradeEntry
    {
        [XmlAttribute]
        public string   oldName;
        [XmlAttribute]
        public string   newName;
    }
}
