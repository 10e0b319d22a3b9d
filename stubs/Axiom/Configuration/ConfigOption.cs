// Stand-in for the Axiom 3-D engine: render options.
using System.Collections.Generic;

namespace Axiom.Configuration
{
    /// <summary>A render option: its name, value and the values it may take.</summary>
    public class ConfigOption
    {
        private readonly string name;
        private readonly List<string> possibleValues = new List<string>();

        public ConfigOption(string name, string value, params string[] possibleValues)
        {
            this.name = name;
            Value = value;
            this.possibleValues.AddRange(possibleValues);
        }

        public string Name { get { return name; } }
        public string Value { get; set; }
        public List<string> PossibleValues { get { return possibleValues; } }
    }

    /// <summary>The render options, found by name.</summary>
    public class ConfigOptionCollection : List<ConfigOption>
    {
        /// <summary>The option of that name; throws when there is none.</summary>
        public ConfigOption this[string name]
        {
            get
            {
                ConfigOption option = Find(o => o.Name == name);
                if (option == null)
                {
                    throw new KeyNotFoundException("No render option '" + name + "'.");
                }
                return option;
            }
        }
    }
}
