/*
 * A node in a parsed script tree, holding a name, text, children and a parent, plus a Processed
 * flag that parsers set on the tokens they have consumed.
 */
using System;
using System.Collections.Generic;

namespace GameFramework.Script
{
    class ScriptToken
    {
        #region Fields

        public string Name;
        public string Text;

        public List<ScriptToken> Children;
        public ScriptToken Parent;

        public bool Processed;

        #endregion
        #region Constructor

        public ScriptToken()
        {
            Name = "";
            Text = "";
            Children = new List<ScriptToken>();
            Processed = false;
        }

        public ScriptToken(String name, String text)
        {
            Name = name;
            Text = text;
            Children = new List<ScriptToken>();
            Processed = false;
        }

        #endregion
        #region Methods

        public override string ToString()
        {
            return Name;
        }

        #endregion

        /// <summary>
        /// Write-only: assigning it sets Processed on this token and, recursively, on every
        /// descendant, for example to make a subtree parseable again.
        /// </summary>
        public bool AllProcessed
        {
            set
            {
                Processed = value;
                foreach (var child in Children)
                {
                    child.AllProcessed = value;
                }
            }
        }

    }
}
