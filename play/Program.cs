// The start: does what a built Unity player does. Registers the build list, tags and layers, loads scene 0,
// then reads typed commands from standard input, one a line, and steps frames. README lists the commands.
using System;

namespace Play
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host host = new Host();
            host.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { host.Run(line); }
                catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
            }
            return 0;
        }
    }
}
