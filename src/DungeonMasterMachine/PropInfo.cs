/*
 * Loads a script section of named prop definitions into one table shared by every PropInfo
 * instance. PropInfo.Parse hands each unprocessed child token to the script manager, casts the
 * result to PropInfoItem and files it under that item's name. Each PropInfoItem keeps its Name
 * child's text and one other child token for later use. The first PropInfo constructed creates the
 * table, and any later one reuses it, so parsing through any instance fills the same dictionary.
 */
using System.Collections.Generic;

namespace GameFramework.DungeonMasterMachine
{
    class PropInfoItem : Script.ScriptElement
    {
        string _name;
        Script.ScriptToken _element;

        public override void Parse(Script.ScriptToken tokens)
        {
            // Only children not yet claimed are taken; if several non-Name children exist, the
            // last one seen becomes the element.
            foreach (Script.ScriptToken child in tokens.Children)
            {
                if (child.Processed == false)
                {
                    if (child.Name == "Name")
                    {
                        this._name = child.Text;
                        child.Processed = true;
                    }
                    else
                    {
                        this._element = child;
                        child.Processed = true;
                    }
                }
            }

            base.Parse(tokens);
        }

        public string Name
        {
            get { return _name; }
        }

        public Script.ScriptToken Element
        {
            get 
            {
                // The stored token is marked not fully processed before it is handed out, so
                // whoever receives it can parse it again.
                _element.AllProcessed = false;
                return _element;
            }
        }
    }

    /// <summary>
    /// Singleton: only the first instance becomes Instance and creates the item table, which later
    /// instances add to.
    /// </summary>
    class PropInfo : Script.ScriptElement
    {
        static PropInfo instance;
        Dictionary<string, PropInfoItem> _items;

        public PropInfo()
        {
            // The first instance creates the table; later instances point at the first one's
            // dictionary.
            if (instance == null)
            {
                instance = this;
                this.Initialize();
            }
            else
            {
                _items = Instance.Items;
            }
        }
         
        public static PropInfo Instance
        {
            get { return instance; }
        }

        public void Initialize()
        {
            _items = new Dictionary<string, PropInfoItem>();
        }

        public void Dispose()
        {

        }

        public override void Parse(Script.ScriptToken tokens)
        {
            foreach (Script.ScriptToken child in tokens.Children)
            {
                if (child.Processed == false)
                {
                    PropInfoItem item = (PropInfoItem)Script.ScriptManager.Instance.CreateElement(child);
                    // Dictionary.Add throws if two items share a name, so prop names must be
                    // unique across all parsed sections.
                    _items.Add(item.Name, item);
                    child.Processed = true;
                }
            }

            base.Parse(tokens);
        }

        public Dictionary<string, PropInfoItem> Items
        {
            get { return _items; }
        }

    }
}
