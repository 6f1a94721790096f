/*
 * Presents a filter rule's stored value as a typed ApplyScope for data binding.
 */
namespace Views {
    public sealed class ApplyScopeRuleViewModel : FilterRuleViewModel2 {
        public ApplyScopeRuleViewModel (PermissionsReporter.Model.FilterRule rule) : base (rule) {
        }
        
        public PermissionsReporter.Model.ApplyScope ApplyScope {
			get {
                // A null value reads as ThisFolderOnly without being written back to the rule.
                return (PermissionsReporter.Model.ApplyScope) (filterRule.FilterValue.Value ?? PermissionsReporter.Model.ApplyScope.ThisFolderOnly);
			} set {
                // Skips the change notification when the scope is unchanged.
                if (!Equals(filterRule.FilterValue.Value, value)) {
					filterRule.FilterValue.Value = value;
					OnPropertyChanged(ResourceStringLoader.GetString(401194358));
				}
			}
		}
    }
}
