using System;
using System.Linq;

namespace BurnHost
{
    static class Program
    {
        /// <summary>
        /// BurnHost.exe APPLICATION_FOLDER [Burn's switches] [NAME=VALUE ...] [bundle state] [the application's switches]
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: BurnHost.exe APPLICATION_FOLDER [/quiet|/passive] [/install|/uninstall|/repair|/modify|/layout [DIR]|/help]");
                Console.Error.WriteLine("    [/norestart|/forcerestart|/promptrestart] [NAME=VALUE ...] [--installed] --version=V");
                Console.Error.WriteLine("    [--related=ID,TAG,VERSION[,RELATION]] [--package=ID,STATE] [--state=FILE] [application switches]");
                return 2;
            }
            Engine engine;
            try
            {
                engine = new Engine(args.Skip(1));
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            // Burn loads the application from its own bundle; here the folder comes from the first
            // argument.
            return engine.Run(args[0]);
        }
    }
}
