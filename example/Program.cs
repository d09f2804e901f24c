// The library's example: opens FILE.ini, sets KEY of SECTION to VALUE when those are given, then
// prints each section as [name] followed by its key=value lines.
using System;
using Bentley.OpenPlant.BridgeFormats.ini;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            IniFile ini = IniFile.FromFile(args[0]);

            if (args.Length > 3)
                ini[args[1]][args[2]] = args[3];

            foreach (IniFileSection section in ini.sections)
            {
                Console.WriteLine("[{0}]", section.Name);
                foreach (IniFileElement element in section.elements)
                    Console.WriteLine("{0}={1}", element.Key, element.Value);
            }
        }
    }
}
