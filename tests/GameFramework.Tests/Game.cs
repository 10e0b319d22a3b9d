using System;
using System.Diagnostics;
using System.IO;
using System.Text;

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
        /// A new folder whose map, the one with the first spawn point given in Levels.xml, has
        /// only the second as its spawn point.
        /// </summary>
        public static string NewFolderWithOneSpawnPoint(string first, string only)
        {
            string folder = NewFolder();
            string levels = Path.Combine(folder, "Scripts", "Levels.xml");
            string text = File.ReadAllText(levels);
            int start = text.IndexOf("<Pos>" + first + "</Pos>");
            File.WriteAllText(levels, text.Remove(start, text.IndexOf("</SpawnPoints>", start) - start).Insert(start, "<Pos>" + only + "</Pos>"));
            return folder;
        }

        /// <summary>
        /// Runs the game in the folder (a new one if none is given) on the commands, separated by
        /// ';', and returns what it printed. The command "loaded" runs frames until the loading
        /// screen has gone, so that what follows starts on the same frame of the level however
        /// long the loading thread takes on this machine.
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
                var error = game.StandardError.ReadToEndAsync();
                StringBuilder output = new StringBuilder();
                int shows = 0;
                foreach (string command in (commands + ";quit").Split(';'))
                {
                    if (command == "loaded")
                    {
                        WaitForLevel(game, output, shows);
                        shows = 0;
                    }
                    else
                    {
                        game.StandardInput.WriteLine(command);
                        shows += command == "show" ? 1 : 0;
                    }
                }
                game.StandardInput.Close();
                output.Append(game.StandardOutput.ReadToEnd());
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

        /// <summary>
        /// Runs one frame and a show at a time until the GUI overlay no longer holds the loading
        /// window. What the earlier commands printed, up to the first of these shows, is added to
        /// the output; these shows are not.
        /// </summary>
        static void WaitForLevel(Process game, StringBuilder output, int shows)
        {
            bool loading = true;
            while (loading)
            {
                game.StandardInput.WriteLine("frames 1");
                game.StandardInput.WriteLine("show");
                game.StandardInput.Flush();
                string line;
                while (!(line = game.StandardOutput.ReadLine()).StartsWith("Overlay Gui/GuiOverlay") || shows > 0)
                {
                    shows -= line.StartsWith("Overlay Gui/GuiOverlay") ? 1 : 0;
                    output.AppendLine(line);
                }
                loading = false;
                while (!(line = game.StandardOutput.ReadLine()).StartsWith("Overlay Gui/CursorOverlay"))
                {
                    loading |= line.Contains("LoadingWindow");
                }
            }
        }
    }
}
