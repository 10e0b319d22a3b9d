/*
 * Base effect whose per-frame Update does nothing until a subclass overrides it.
 */
namespace GameFramework.Effects
{
    class Effect
    {
        public Effect()
        {
        }

        public virtual void Update(float timesincelast)
        {
        }
    }
}
