using System.IO;

namespace Bentley.OpenPlant.BridgeFormats
{
    /// <summary>
    /// Base for every bridge format: the path of the file it reads and writes.
    /// </summary>
    public abstract class BridgeBase
    {
        #region Initialization

        private string  _filePath;

        public string FilePath
        {
            get { return this._filePath; }
        }
        public string FileName
        {
            get { return Path.GetFileName(this._filePath); }
        }

        public BridgeBase(string filePath)
        {
            this._filePath  = filePath;
        }
        public BridgeBase()
        {
        }

        #endregion
    }
}
