using System;
using System.Diagnostics;
using System.IO;

namespace GameFramework.Tests
{
    /// <summary>
    /// Starts the built game as `dotnet run --project src` does, from its own folder of media
    /// files, and feeds it input commands on standard input.
    /// </summary>
    static class Game
    {
        /// <summary>A new working folder holding a fresh copy of the game's media files.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "GameFrameworkTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "EngineConfig.xml"), Path.Combine(folder, "EngineConfig.xml"));
            foreach (string media in new[] { "Scripts", "Terrain", "Models", "Sounds" })
            {
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, media)))
                {
                    Directory.CreateDirectory(Path.Combine(folder, media));
                    File.Copy(file, Path.Combine(folder, media, Path.GetFileName(file)));
                }
            }
            return folder;
        }

        /// <summary>
        /// Runs the game in the folder (a new one if none is given) on the commands, separated by
        /// ';', and returns what it printed.
        /// </summary>
        public static string Run(string commands, string folder = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameFramework.dll") + "\"");
            start.WorkingDirectory = folder ?? NewFolder();
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process game = Process.Start(start))
            {
                game.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
                game.StandardInput.Close();
                var error = game.StandardError.ReadToEndAsync();
                string output = game.StandardOutput.ReadToEnd();
                if (!game.WaitForExit(300000))
                {
                    game.Kill();
                }
                if (folder == null)
                {
                    Directory.Delete(start.WorkingDirectory, true);
                }
                return output + error.Result;
            }
        }
    }
}
