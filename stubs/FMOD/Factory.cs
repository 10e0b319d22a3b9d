// Stand-in for FMOD Ex's C# wrapper: the factory that makes the sound system.
namespace FMOD
{
    /// <summary>
    /// Makes the sound system, which stands in for a sound device.
    /// </summary>
    public class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }
}
