/*
 * Describes a scriptable object with a model. Parse maps MeshName to SetModel and ScaleFactor to a
 * uniform Scale, marks those tokens processed, and passes all tokens on to StdObject's parse. The
 * constructors forward to StdObject.
 */
using Axiom.Math;
using Axiom.Graphics;
using Axiom.Core;
using Axiom.Collections;

using GameFramework.Script;

namespace GameFramework.Objects
{
    class Prop : StdObject
    {
        private string proptypename = "";
        public string PropTypeName
        {
            get { return proptypename; }
            set { proptypename = value; }
        }

        public Prop()
        {

        }
        public Prop(Vector3 pos, Vector3 vel, Quaternion orientation)
            : base(pos, vel, orientation)
        {
            
        }
        public Prop(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
            : base(pos, vel, orientation, owner)
        {
            
        }

        /// <summary>
        /// Transforms a script tag into its relevant meanings.
        /// </summary>
        /// <param name="tokens"></param>
        public override void Parse(ScriptToken tokens)
        {
            foreach (ScriptToken pair in tokens.Children)
            {
                if (!pair.Processed)
                {
                    if (pair.Name == "MeshName")
                    {
                        pair.Processed = true;
                        this.SetModel(pair.Text);
                    }
                    // This is a separate if rather than else-if, but the names differ, so at most
                    // one branch matches. For example, "2" gives Scale (2,2,2).
                    if (pair.Name == "ScaleFactor")
                    {
                        pair.Processed = true;
                        float s = float.Parse(pair.Text);
                        this.Scale = new Vector3(s, s, s);
                    }
                }
            }
            base.Parse(tokens);
        }
    }
}
