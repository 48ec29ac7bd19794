// The start: loads the Core scene (or the level given by --level <id>) and plays it from typed commands.
using System;

namespace GlassDefender.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string levelOverrideId = null;
            // Exactly "--level <id>" sets the level; any other non-empty argument list prints the
            // usage and returns exit code 2.
            if (args.Length == 2 && args[0] == "--level")
            {
                levelOverrideId = args[1];
            }
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project examples/GlassDefender [-- --level <id>]");
                return 2;
            }

            CoreScene scene;
            try
            {
                // A load failure raised as InvalidOperationException prints its message and
                // returns exit code 1; other exceptions are not caught here.
                scene = CoreScene.Load(levelOverrideId);
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            var shell = new CommandShell(scene);
            Console.WriteLine(shell.Status());
            string line;
            // Reads lines until the input ends, then returns 0.
            while ((line = Console.ReadLine()) != null)
            {
                // With piped input, each non-blank command is echoed, so the transcript shows
                // which line produced each report.
                if (Console.IsInputRedirected && line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line.Trim());
                }

                Console.Write(shell.Execute(line));
            }

            return 0;
        }
    }
}
