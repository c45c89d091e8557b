using System;

namespace Intel.Deployment
{
    /// <summary>
    /// The log of both parts. Each line goes to Writer: standard output unless the host hands another.
    /// </summary>
    public static class Log
    {
        public static Action<string> Writer = Console.WriteLine;

        public static void WriteLine(string format, params object[] args)
        {
            Writer(args.Length == 0 ? format : String.Format(format, args));
        }

        public static void WriteException(string format, params object[] args)
        {
            Writer("Error: " + (args.Length == 0 ? format : String.Format(format, args)));
        }

        public static void WriteException(Exception exception)
        {
            Writer("Error: " + exception);
        }
    }
}
