/*
 * Holds the dungeon's levels in two lookup tables, one keyed by level number and one by level
 * name. The first instance built creates the tables, and every later instance reuses them. Parse
 * turns each unprocessed child token into a level item through the script manager and files it in
 * both tables; Generate writes the number table back out as a token tree. A duplicate number or
 * name makes Dictionary.Add throw, both in AddLevel and in Parse.
 */
using System;
using System.Collections.Generic;

using GameFramework.Script;

namespace GameFramework.DungeonMasterMachine
{
    class LevelInfo : ScriptElement
    {
        /// <summary>
        /// First constructed instance; later instances copy its table references in their
        /// constructor.
        /// </summary>
        private static LevelInfo instance;  
        private Dictionary<int, LevelInfoItem> _items;
        private Dictionary<string, LevelInfoItem> _itemnames;

        public LevelInfo()
        {
            if (instance == null)
            {
                instance = this;
                Initialize();
            }
            else
            {
                // Later instances share the first one's level and name tables.
                _items = Instance.Items;
                _itemnames = Instance.ItemNames;
            } 
        }

        public static LevelInfo Instance
        {
            get { return instance; }
        }

        #region Public Methods

        /// <summary>
        /// Swaps in new empty tables on this instance only; later instances keep the references
        /// they copied when they were built.
        /// </summary>
        public void Initialize()
        {
            _items = new Dictionary<int, LevelInfoItem>();
            _itemnames = new Dictionary<string, LevelInfoItem>();
        }

        public void Dispose()
        {

        }

        public Dictionary<int, LevelInfoItem> Items
        {
            get { return _items; }
        }

        public Dictionary<string, LevelInfoItem> ItemNames
        {
            get { return _itemnames; }
        }

        /// <summary>
        /// Unlike Parse, this adds the name with no check, so a null LevelName makes the name-table
        /// Add throw after the number entry has already been stored.
        /// </summary>
        public void AddLevel(LevelInfoItem level)
        {
            _items.Add(level.Level, level);
            _itemnames.Add(level.LevelName, level);
        }

        public override void Parse(ScriptToken tokens)
        {
            LevelInfoItem item;
            foreach (ScriptToken token in tokens.Children)
            {
                if (!token.Processed)
                {
                    // The script manager builds the element named by the token; the cast throws if
                    // that element is not a LevelInfoItem.
                    item = (LevelInfoItem)ScriptManager.Instance.CreateElement(token);

                    _items.Add(item.Level, item);
                    // A level with no name is still reachable by number, just not by name.
                    if (item.LevelName != null && item.LevelName.Length > 0)
                    {
                        _itemnames.Add(item.LevelName, item);
                    }
                    
                    // Marked so any later pass over the same children skips this token.
                    token.Processed = true;             
                }

            }

            base.Parse(tokens);
        }

        public override ScriptToken Generate()
        {
            ScriptToken head = new ScriptToken ();
            Type me = this.GetType();
            head.Name = me.Namespace + "." + me.Name;

            ScriptToken itm;

            // Only the number table is walked, so each level is emitted once even when it also has
            // a name entry.
            foreach (KeyValuePair<int, LevelInfoItem> kvp in _items)
            {
                itm = kvp.Value.Generate();
                itm.Parent = head;
                head.Children.Add(itm);
            }

            return head;
        }
	    #endregion
    }
}
