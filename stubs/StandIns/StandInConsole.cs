// Stand-in support (no package): the console that the device stand-ins below print to and read from.
// The phone host and tests may replace In and Out.
using System;
using System.IO;

namespace StandIns
{
    public static class StandInConsole
    {
        private static readonly object Gate = new object();

        public static TextReader In { get; set; } = Console.In;
        public static TextWriter Out { get; set; } = Console.Out;

        public static void WriteLine(string line)
        {
            lock (Gate)
            {
                Out.WriteLine(line);
                Out.Flush();
            }
        }

        /// <summary>Prints the question and reads the answer line; null at end of input.</summary>
        public static string Ask(string question)
        {
            lock (Gate)
            {
                Out.WriteLine(question);
                Out.Flush();
                return In.ReadLine();
            }
        }
    }
}
