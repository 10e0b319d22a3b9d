/*
 * Keeps enemy definitions read from script in one name-keyed dictionary shared by every instance.
 * The first instance becomes Instance and creates the dictionary, and each later instance takes
 * that same dictionary through Items, so Parse on any instance adds to one table.
 */
using System.Collections.Generic;
using GameFramework.Objects.Agents;
using GameFramework.Objects;
using GameFramework.Script;

namespace GameFramework.DungeonMasterMachine
{
    /// <summary>
    /// Singleton-style catalogue of enemy definitions keyed by name. Only the first constructed
    /// instance registers and initializes, and later instances add to its table.
    /// </summary>
    class EnemyInfo : ScriptElement
    {
        static EnemyInfo instance;

        Dictionary<string, EnemyInfoItem> _items;

        public EnemyInfo()
        {
            if (instance == null)
            {
                instance = this;
                Initialize();
            }
            else
            {
                // Items returns the dictionary itself, so this instance writes into the first
                // instance's table.
                _items = Instance.Items;
            }
        }
        
        
        public static EnemyInfo Instance
        {
            get
            {
                return instance;
            }
        }

        public  void Initialize()
        {
            _items = new Dictionary<string, EnemyInfoItem>();           

        }

        public void Dispose()
        {
        }


        public override void  Parse(ScriptToken tokens)
        {
            EnemyInfoItem item;

            foreach (ScriptToken token in tokens.Children)
            {
                if (!token.Processed)
                {
                    item = (EnemyInfoItem)ScriptManager.Instance.CreateElement(token);
                    // Dictionary.Add throws ArgumentException when a name is already present, and
                    // the cast throws if the created element is not an EnemyInfoItem.
                    this._items.Add(item.Name, item);

                    token.Processed = true;
                }
            }

            base.Parse(tokens);
        }

        #region Properties

        public Dictionary<string, EnemyInfoItem> Items
        {
            get
            {
                return _items;
            }
        }

        #endregion
    }
}
