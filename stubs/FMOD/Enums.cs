// Stand-in for FMOD Ex's C# wrapper: the result codes and sound modes that the game uses.
using System;

namespace FMOD
{
    /// <summary>
    /// What an FMOD call returns; OK on success.
    /// </summary>
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
    }

    /// <summary>
    /// How a sound is made and played; bit flags with FMOD Ex's values.
    /// </summary>
    [Flags]
    public enum MODE : uint
    {
        LOOP_NORMAL = 0x00000002,
        _3D         = 0x00000010,
        HARDWARE    = 0x00000020,
    }
}
