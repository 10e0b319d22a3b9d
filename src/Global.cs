/*
 * Holds process-wide shared state (engine root, window, terrain, camera, scene manager, game mode)
 * and the list of timers that FrameStarted advances, in list order, once per frame.
 */
using System.Collections.Generic;
using Axiom.Core;
using Axiom.Graphics;
using GameFramework.Graphics;
using GameFramework.Time;

namespace GameFramework
{
    static class Global
    {
        public enum NewGameState
        {
            PlayGame, MultiplayerGame, LevelEditor, None
        }

        public static float WaterHeight;
        private static int nameCounter = -1;
     
        public static Root GameRoot;
        public static RenderWindow RenderWindow;
        public static List<Timer> Timers = new List<Timer>();

        public static Terrain3d Terrain;
        public static Camera Cam;
        public static SceneManager Mgr;

        public static double timeSinceStart = 0;

        public static bool NewGame;
        public static NewGameState CurrentGameState = NewGameState.None;

        public static void FrameStarted(object source, FrameEventArgs e)
        {
            foreach (Timer timer in Timers)
            {
                timer.Update();
            }
        }

        public static string GetUniqueName()
        {
            // The counter starts at -1, so the first call returns "UName0", then "UName1", and so
            // on.
            nameCounter += 1;
            return "UName" + nameCounter;
        }
    }
}
