/*
 * Base for script elements: Parse reads from a ScriptToken and Generate returns one; here both do
 * nothing, and Generate returns null.
 */
namespace GameFramework.Script
{
    class ScriptElement
    {
        public ScriptElement()
        {

        }

        public virtual void Parse(ScriptToken tokens)
        {

        }

        public virtual ScriptToken Generate()
        {
            return null;
        }
    }
}
