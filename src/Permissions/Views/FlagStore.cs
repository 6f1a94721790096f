using System.Collections.Generic;

namespace Permissions.Views
{
    public sealed class FlagStore
    {
        private static FlagStore instance;

        private readonly Dictionary<string, bool> expanderStates = new();

        /// <summary>
        /// Lazily created and not synchronized, so it is meant for use from the UI thread only.
        /// </summary>
        public static FlagStore Instance => instance ??= new FlagStore();

        /// <summary>
        /// Names never set read as true, so every expander starts open until it is explicitly
        /// collapsed.
        /// </summary>
        public bool this[string name]
        {
            //getting requested value from defined dictionary. note, if value is not present in the dictionary returns true.
            get => !expanderStates.ContainsKey(name) || expanderStates[name];

            //overriding requested value in defined dictionary.
            set => expanderStates[name] = value;
        }
    }
}
