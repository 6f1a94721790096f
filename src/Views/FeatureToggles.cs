/*
 * Process-wide, lazily created store of named on/off flags in which any name that was never set
 * reads as enabled.
 */
using System.Collections.Generic;

namespace Views
{
    public sealed class FeatureToggles
    {
        private static FeatureToggles _instance;

        private readonly Dictionary<string, bool> _features = new Dictionary<string, bool>();

        public FeatureToggles()
        {
        }

        public static FeatureToggles Instance
        {
            get { return _instance ?? (_instance = new FeatureToggles()); }
        }

        public bool this[string name]
        {
            // Unknown names default to true. For example, this["x"] returns true until it is set
            // to false, after which it returns false.
            get { return !_features.ContainsKey(name) || _features[name]; }
            set { _features[name] = value; }
        }
    }
}
