/*
 * Turns a parsed script block into a font description (a name, a character height, and a top and a
 * bottom colour) and can publish it in the GUI's shared font table under a lookup name. Parse
 * looks only at child tokens not yet marked processed, marks each one it uses, and then passes the
 * same token tree to the base class. The Global and LookupName keys may come in either order,
 * because a true Global read before any lookup name is held back and registered once LookupName
 * arrives.
 */
namespace GameFramework.GUI
{
using System;
using System.IO;
using GameFramework.Script;

using Axiom.Core;
using Axiom.Scripting;

class Font : ScriptElement
{
    string name;
    int charheight;
    ColorEx topcolor;
    ColorEx bottomcolor;

    public Font()
        : base()
    {
    }

    public override void Parse(ScriptToken tokens)
    {
        // Set when Global is true but no LookupName has been read yet, so LookupName can do the
        // registration later.
        bool registerWhenParsed = false;
        string lookupname = "";

        foreach (ScriptToken key in tokens.Children)
        {
            if (key.Processed)
            {
                continue;
            }
            if (key.Name == "Name")
            {
                name = key.Text;
                key.Processed = true;
            }
            else if (key.Name == "CharacterHeight")
            {
                // int.Parse throws on text that is not a whole number, which stops the rest of the
                // parse.
                this.charheight = int.Parse(key.Text);
                key.Processed = true;
            }
            else if (key.Name == "TopColor")
            {
                StringReader sr = new StringReader(key.Text);
                string line = ParseHelper.ReadLine(sr);
                // Only the first line is used, split on single spaces, and the first three values
                // become red, green and blue, so "1 0.5 0" gives (1, 0.5, 0). Extra values are
                // ignored, and because Split keeps empty entries, two spaces in a row make
                // float.Parse fail.
                string[] colors = line.Split(new char[] { ' ' });
                this.topcolor = new ColorEx(float.Parse(colors[0]), float.Parse(colors[1]), float.Parse(colors[2]));
                key.Processed = true;
            }
            else if (key.Name == "BottomColor")
            {
                StringReader sr = new StringReader(key.Text);
                string line = ParseHelper.ReadLine(sr);
                string[] colors = line.Split(new char[] { ' ' });
                this.bottomcolor = new ColorEx(
                    float.Parse(colors[0]),
                    float.Parse(colors[1]),
                    float.Parse(colors[2]));
                key.Processed = true;
            }
            else if (key.Name == "Global")
            {
                // bool.Parse accepts only true or false, in any letter case. A false value
                // registers nothing but still marks the key processed.
                if (bool.Parse(key.Text))
                {
                    if (lookupname.Length > 0)
                    {
                        Gui.Instance.Fonts.Add(lookupname, this);
                    }
                    else
                    {
                        registerWhenParsed = true;
                    }
                }
                key.Processed = true;
            }
            else if (key.Name == "LookupName")
            {
                lookupname = key.Text;
                key.Processed = true;
                // Honours a Global true that was read before this key.
                if (registerWhenParsed)
                {
                    Gui.Instance.Fonts.Add(lookupname, this);
                }
            }
        }

        base.Parse(tokens);
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public int CharacterHeight
    {
        get
        {
            return charheight;
        }
        set
        {
            charheight = value;
        }
    }

    public ColorEx TopColor
    {
        get
        {
            return topcolor;
        }
        set
        {
            topcolor = value;
        }
    }

    public ColorEx BottomColor
    {
        get
        {
            return bottomcolor;
        }
        set
        {
            bottomcolor = value;
        }
    }
}
}
