/*
 * Holds one enemy definition read from a script token tree. The Name child gives the enemy's name,
 * and the other unprocessed child is kept whole as an element subtree that other code parses
 * later.
 */
using GameFramework.Script;
using Axiom.Core;
using Axiom.Math;

namespace GameFramework.DungeonMasterMachine
{
    class EnemyInfoItem : ScriptElement
    {
        #region Fields

        string _name;
        ScriptToken _element;

        #endregion

        #region ScriptElement

        public override void Parse(ScriptToken tokens)
        {
            foreach (ScriptToken token in tokens.Children)
            {
                if (token.Processed == true)
                    continue;

                if (token.Name == "Name")
                {
                    _name = token.Text;
                    token.Processed = true;
                }
                else
                {
                    // Any child other than Name is kept here; if there are several, the last one
                    // wins.
                    _element = token;
                    token.Processed = true;
                }
            }
            base.Parse(tokens);
        }

        #endregion

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public ScriptToken Element
        {
            get
            {
                // Clearing the flags on the whole subtree lets each reader parse the element again
                // from scratch.
                _element.AllProcessed = false;
                return _element;
            }
        }
    }
}
