/*
 * Wraps a Windows profile (INI) file through the kernel32 private profile functions, modelling it
 * as a file object that owns named sections, each owning key/value elements. IniFile.FromFile is
 * the usual entry point: it caches one instance per path, or returns an Ini2PcfFile when a
 * same-named .cfg sits beside the file, and then loads the section names, which builds each
 * IniFileSection and reads its elements at once. After loading, reads are answered from the
 * in-memory dictionaries. Setters and deletes change the dictionary and write through to the file
 * straight away.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Bentley.Plant.Core.Utilities;
using Bentley.Plant.Core.ConfigManager;

namespace Bentley.OpenPlant.BridgeFormats.ini
{
    public abstract class IniFileBase : BridgeBase
    {
        #region Initialization

        public IniFileBase(string filePath) : base (filePath)
        {
        }
        public IniFileBase()
        {
        }

        #endregion

        #region Win32 API accessors
        
        /// <summary>
        /// WritePrivateProfileString deletes the key when val is null and the whole section when
        /// key is null; the delete paths below rely on this.
        /// </summary>
        [DllImport("kernel32")]
        protected static extern long WritePrivateProfileString(string section, string key, string val, string filePath); 
  
        [DllImport("kernel32")]
        protected static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", SetLastError=true)] 
        protected static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);

        [DllImport("kernel32", SetLastError=true)] 
        protected static extern int GetPrivateProfileSection(string section, byte[] lpszReturnBuffer, int nSize, string lpFileName);

        /// <summary>
        /// Buffer lengths passed to the profile reads: section lists and section-name lists longer
        /// than MAX_SECTION_SIZE, and single values longer than MAX_VALUE_SIZE, are cut off by the
        /// API.
        /// </summary>
        protected readonly int	MAX_SECTION_SIZE= 32767;
        protected readonly int	MAX_VALUE_SIZE	= 255;

        private readonly string	MSDIR_CFG	= "msdir.cfg";
        private readonly string	SECTION_GENERAL	= "General";
        private readonly string	_USTN_INSTALLED_WORKSPACEROOT	= "_USTN_INSTALLED_WORKSPACEROOT";
        public readonly string	_USTN_INSTALLED_WORKSPACEROOT_PARAM	= "$(_USTN_INSTALLED_WORKSPACEROOT)";

        /// <summary>
        /// Writes a string to the specified section of the file
        /// </summary>
        protected void	IniWriteValue(string Section, string Key, string Value)
        { 
            WritePrivateProfileString(Section, Key, Value, this.FilePath); 
        } 
 
        /// <summary>
        /// Reads a string from the specified section of the file
        /// </summary>
        protected string IniReadValue(string Section, string Key)
        { 
            System.Text.StringBuilder   temp = new System.Text.StringBuilder(MAX_VALUE_SIZE); 
 
            // An absent key or section yields the empty default string, so a missing key cannot be
            // told apart from an empty value.
            GetPrivateProfileString(Section, Key, "", temp, MAX_VALUE_SIZE, this.FilePath); 
            return temp.ToString(); 
        } 

        #endregion
    }

    /// <summary>
    /// One key/value pair with no setters; Content keeps the whole entry text, e.g. "a=1" for key a
    /// and value 1.
    /// </summary>
    public class IniFileElement : IniFileBase
    {
        #region Initialization

        private string  _key;
        private string  _value;
        private string  _content;

        public string Key
        {
            get { return _key; }
        }
        public string Value
        {
            get { return _value; }
        }
        public string Content
        {
            get { return _content; }
        }

        public IniFileElement(string key, string value, string content, string filePath) : base(filePath)
        {
            _key    = key;
            _value  = value;
            _content = content;
        }
        #endregion
    }

    /// <summary>
    /// One named section. The constructor loads all of its key/value pairs into _iniFileElements at
    /// once, and later reads are answered from that dictionary rather than from the file.
    /// </summary>
    public class IniFileSection : IniFileBase
    {
        #region Initialization

        protected Dictionary<string, IniFileElement>    _iniFileElements = new Dictionary<string, IniFileElement>();
        private string                                  _sectionName;

        public string Name
        {
            get { return _sectionName; }
        }

        public IniFileSection(string sectionName, string fileName) : base(fileName)
        {
            _sectionName    = sectionName;
            // LoadAllElements is virtual and is called here, so an override runs before the
            // derived constructor body has set its own fields.
            LoadAllElements();
        }

        /// <summary>
        /// Live view of the dictionary values; it reflects later sets and deletes, so it must not
        /// be enumerated while the section is being changed.
        /// </summary>
        public ICollection<IniFileElement> elements
        {
            get { return _iniFileElements.Values; }
        }
        public ICollection<string> GetKeys()
        {
            return _iniFileElements.Keys;
        }

        /// <summary>
        /// Reads the whole section in one call as null-separated key=value entries and fills the
        /// dictionary, returning the number of keys kept. A missing or empty section gives a count
        /// of 0 and an empty dictionary.
        /// </summary>
        protected virtual int LoadAllElements()
        {
            _iniFileElements.Clear();

            byte[] buffer = new byte[MAX_SECTION_SIZE];
            int count = GetPrivateProfileSection(_sectionName, buffer, buffer.Length, FilePath);
            if (count > 0)
            {
                // NOTE: always use the default encoding (for local locale)
                string allElementsInSection = System.Text.Encoding.Default.GetString(buffer);
                // Cuts the decoded text to the reported length less one, dropping the zero bytes
                // that fill the rest of the buffer; for entries a=1 and b=2 the kept text splits
                // into "a=1" and "b=2".
                allElementsInSection = allElementsInSection.Substring(0, count - 1);
                
                string[] elements = allElementsInSection.Split(new char[] { '\0' });
    
                for (int i = 0; i < elements.Length; i++)
                {
                    string element = elements[i];
                    // Empty pieces left by adjacent separators are skipped.
                    if (element != null && element.Length > 0)
                    {
                        // Split at the first '=' only, so a value that itself holds '=' stays
                        // whole; a repeated key keeps its first value, as the profile read does.
                        string[] tokens = element.Split(new char[] { '=' }, 2);
                        // An entry with no '=' gives a single token and is not stored.
                        if (tokens.Length > 1)
                            _iniFileElements.TryAdd(tokens[0], new IniFileElement(tokens[0], tokens[1], element, FilePath));
                    }
                }
            }

            return _iniFileElements.Count;
        }


        #endregion
        
        /// <summary>
        /// Only keys already in the dictionary are deleted. The null value removes the key from the
        /// file before the key leaves the dictionary, and the result reports the in-memory removal.
        /// </summary>
        public virtual bool DeleteKey(string key)
        {
            IniFileElement  iniElement  = null;

            if (!this._iniFileElements.TryGetValue(key, out iniElement))
            {
                // no element with the input key is found
                return false;
            }

            this.IniWriteValue(this._sectionName, key, null);
            return this._iniFileElements.Remove(key);
        }

        /// <summary>
        /// Deletes every loaded key from the file one at a time, then empties the dictionary. The
        /// dictionary is cleared only after the loop, because removing entries while enumerating
        /// its keys would throw.
        /// </summary>
        public virtual void ClearElements()
        {
            string              key;
            IniFileElement      iniElement  = null;

            for (Dictionary<string, IniFileElement>.KeyCollection.Enumerator e = _iniFileElements.Keys.GetEnumerator(); e.MoveNext();)
            {
                key         = e.Current;
                iniElement  = null;

                this._iniFileElements.TryGetValue(key, out iniElement);
                if (iniElement != null)
                    this.IniWriteValue(_sectionName, key, null);
            }

            _iniFileElements.Clear();
        }

        /// <summary>
        /// Get returns the empty string for an unknown key, the same as for a key with an empty
        /// value. Set adds or replaces the in-memory element first, then writes the value to the
        /// file under this section.
        /// </summary>
        public virtual string this[string key]
        {
            get
            {
                IniFileElement  iniElement  = null;

                this._iniFileElements.TryGetValue(key, out iniElement);

                return ((iniElement == null) ? string.Empty : iniElement.Value);
            }
            set
            {
                this._iniFileElements[key] = new IniFileElement(key, value, string.Format("{0}={1}", key, value), FilePath);
                this.IniWriteValue(_sectionName, key, value);
            }
        }
    }

    /// <summary>
    /// A whole profile file as a set of sections keyed by name, plus a static cache of the files
    /// opened through FromFile and RefreshFromFile.
    /// </summary>
    public class IniFile : IniFileBase
    {
        #region Initialization

        /// <summary>
        /// Shared by all IniFile instances. The keys are paths exactly as callers passed them, so
        /// two spellings of the same file get separate entries.
        /// </summary>
        protected static Dictionary<string, IniFile>    _iniFilesLoaded        = new Dictionary<string, IniFile>();
        protected Dictionary<string, IniFileSection>    _iniSections            = new Dictionary<string, IniFileSection>();

        public ICollection<IniFileSection> sections
        {
            get { return _iniSections.Values; }
        }

        /// <summary>
        /// Creates the containing folder when it is missing, even when the cache already holds the
        /// path, then returns the cached instance for this exact path if there is one. Otherwise,
        /// for plant\a.ini it checks for plant\a.cfg: if that file exists an Ini2PcfFile is built
        /// from the cfg path, else a plain IniFile is built from the given path. Its sections are
        /// loaded before it is cached.
        /// </summary>
        public static IniFile FromFile(string filePath)
        {
            IniFile iniFile = null;

            string  directory           = Path.GetDirectoryName(Path.GetFullPath(filePath)); 
            string  fileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            if (_iniFilesLoaded.TryGetValue(filePath, out iniFile))
            {
                // found it in the loaded files list
                return iniFile;
            }
            
            // need to load
            // first, look for associated xml/cfg in the same directory
            string  assocCfgFilePath    = Path.Combine(directory, string.Format(@"{0}.cfg", fileNameNoExtension));
            if (File.Exists(assocCfgFilePath))
            {
                // Found associated cfg/xml
                iniFile = new ini2pcf.Ini2PcfFile(assocCfgFilePath);
            }
            else
            {
                // create a new IniFile
                iniFile = new IniFile(filePath);
            }
            // LoadAllSectionNames is virtual, so for an Ini2PcfFile the sections come from the
            // upgrade XML rather than from reading the file.
            iniFile.LoadAllSectionNames();

            _iniFilesLoaded[filePath] = iniFile;
            return iniFile;
        }

        /// <summary>
        /// Uses the same lookup as FromFile but skips the cache check. It always builds a fresh
        /// instance, which replaces any cached one, so FromFile no longer returns references to the
        /// old instance.
        /// </summary>
        public static IniFile RefreshFromFile(string filePath)
        {
            IniFile iniFile;

            string  directory           = Path.GetDirectoryName(Path.GetFullPath(filePath)); 
            string  fileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // need to load
            // first, look for associated xml/cfg in the same directory
            string  assocCfgFilePath    = Path.Combine(directory, string.Format(@"{0}.cfg", fileNameNoExtension));
            if (File.Exists(assocCfgFilePath))
            {
                // Found associated cfg/xml
                iniFile = new ini2pcf.Ini2PcfFile(assocCfgFilePath);
            }
            else
            {
                // create a new IniFile
                iniFile = new IniFile(filePath);
            }
            iniFile.LoadAllSectionNames();

            _iniFilesLoaded[filePath] = iniFile;

            return iniFile;
        }

        // Same as FromFile, but does not take advantage of cfg/xml support + referencing app-level cache
        public static IniFile JustFromFile(string filePath)
        {
            // Always a plain IniFile that is never cached, even when a matching .cfg exists beside
            // the file.
            IniFile iniFile;

            string  directory           = Path.GetDirectoryName(Path.GetFullPath(filePath)); 
            string  fileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            iniFile         = new IniFile(filePath);
            iniFile.LoadAllSectionNames();
            return iniFile;
        }

        public IniFile(string filePath) : base (filePath)
        {
        }
        public IniFile()
        {
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Fetches all section names in one call as null-separated text, then creates an
        /// IniFileSection for each name, which loads that section's elements at once. The unused
        /// tail of the buffer decodes to null characters, so the split yields many empty strings;
        /// the check below skips them.
        /// </summary>
        protected virtual int LoadAllSectionNames()
        {
            _iniSections.Clear();
    
            byte[]      buffer  = new byte[MAX_SECTION_SIZE];
            ArrayList   names   = new ArrayList();
	
            GetPrivateProfileSectionNames(buffer, buffer.Length, FilePath);
	
            // NOTE: always use the default encoding (for local locale)
            string allSections = System.Text.Encoding.Default.GetString(buffer);
            allSections = allSections.TrimEnd(new char[] { });

            string[] sections = allSections.Split(new char[] { '\0' });

            for (int i = 0; i < sections.Length; i++)
            {
                string sectionName = sections[i];
                if (sectionName != string.Empty)
                    _iniSections.TryAdd(sectionName, new IniFileSection(sectionName, FilePath));
            }

            return _iniSections.Count;
        }

        #endregion

        /// <summary>
        /// Returns the same live collection as GetSectionNames.
        /// </summary>
        public ICollection<string> GetKeys()
        {
            return _iniSections.Keys;
        }
        
		public ICollection<string> GetSectionNames()
        {
            return _iniSections.Keys;
        }
        
		/// <summary>
		/// An unknown name returns false and leaves the file alone. For a known name, the null key
		/// removes the whole section from the file before the section is dropped from memory.
		/// </summary>
		public virtual bool DeleteSection(string sectionName)
        {
            IniFileSection  iniSection  = null;

            if (!this._iniSections.TryGetValue(sectionName, out iniSection))
            {
                // no section found in the ini file
                return false;
            }

            this.IniWriteValue(sectionName, null, null);

            return this._iniSections.Remove(sectionName);
        }

        /// <summary>
        /// Never returns null. An unknown name gets a new section object, which reads any entries
        /// the file has for it, and the object is cached so later lookups return it. Nothing is
        /// written until a value is set on it.
        /// </summary>
        public virtual IniFileSection this[string sectionName]
        {
            get
            {
                IniFileSection  iniSection  = null;

                this._iniSections.TryGetValue(sectionName, out iniSection);

                // instead of returning a null, create a new section in memory
                if (iniSection == null)
                {
                    iniSection = new IniFileSection(sectionName, FilePath);
                    this._iniSections.Add(sectionName, iniSection);
                }

                return iniSection;
            }
        }
    }
}
