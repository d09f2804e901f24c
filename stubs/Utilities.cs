// Stand-in for the host program's utilities singleton: only the program path that the library reads.
using System;

namespace Bentley.Plant.Core.Utilities
{
    public class PlantBaseUtilities
    {
        /// <summary>
        /// The folder of the running program, ending with the directory separator.
        /// </summary>
        public string GetProgramPath()
        {
            return AppContext.BaseDirectory;
        }
    }

    public class OPOMUtilities : PlantBaseUtilities
    {
        private static readonly OPOMUtilities   _instance   = new OPOMUtilities();

        public static OPOMUtilities Instance
        {
            get { return _instance; }
        }
    }
}
