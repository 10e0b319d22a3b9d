using Axiom.Math;

namespace GameFramework.DungeonMasterMachine
{
    /// <summary>
    /// A prop placed in a level: its Props.xml type, position, scale and orientation.
    /// </summary>
    class PropInstanceInfo
    {
        public string type;
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion orientation;
    }

    /// <summary>
    /// An enemy placed in a level: its Enemies.xml type, position, scale, orientation, the gift
    /// its killer receives, and whether its death ends the level.
    /// </summary>
    class EnemyInstanceInfo
    {
        public string type;
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion orientation;
        public string gift;
        public bool boss;
    }
}
