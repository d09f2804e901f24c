/*
 * Holds the upgrade mapping read from an XML document: a list of Section entries, stored as
 * repeated Section elements, loaded and saved whole through XmlSerializer. GetCfgs collects the
 * distinct cfg names those sections point at, which the macro handler later searches.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

namespace Bentley.OpenPlant.BridgeFormats.DOM
{
    [Serializable]
    public class UpgradeXML
    {
        [XmlElement("Section")]
        public List<Section> Sections
        {
            get { return this._sections; }
            set { this._sections = value; }
        }




        public void Save(string fileName)
        {
            using (StreamWriter wtr = new System.IO.StreamWriter(fileName))
            {
                XmlSerializer mySerializer = new XmlSerializer(this.GetType());
                mySerializer.Serialize(wtr, this);
                wtr.Flush();
            }
        }


        public static UpgradeXML Load(string fileName)
        {
            using (StreamReader rdr = new StreamReader(fileName))
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(UpgradeXML));
                return (mySerializer.Deserialize(rdr) as UpgradeXML);
            }
        }
   

        /// <summary>
        /// Returns each distinct cfg value once, in order of first appearance; for sections with
        /// cfgs a, b, a the result is a, b.
        /// </summary>
        public List<string> GetCfgs()
        {
            List<string> cfgs = new List<string>();

            foreach (Section section in this._sections)
            {
                if (!cfgs.Contains(section.cfg))
                    cfgs.Add(section.cfg);
            }

            return cfgs;
        }


        private List<Section>   _sections;
    }
}
