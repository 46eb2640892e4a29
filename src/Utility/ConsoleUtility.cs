/*
 * Launches AgentConsole.exe only when it is found in the application's base directory. An empty
 * string from GetConsoleExeDirectory means not found, and LaunchConsole then does nothing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Utility
{
    public static class PathUtility
    {
        public const string ConsoleExeName = "AgentConsole.exe";

        public static string GetConsoleExeDirectory()
        {
            return File.Exists(Path.Combine(AppContext.BaseDirectory, ConsoleExeName)) ? AppContext.BaseDirectory : string.Empty;
        }
    }

    public static class ConsoleUtility
    {
        public static void LaunchConsole()
        {
            string directory = PathUtility.GetConsoleExeDirectory();
            if (!string.IsNullOrEmpty(directory))
            {
                Process.Start(Path.Combine(directory, PathUtility.ConsoleExeName));
            }
        }
    }
}
