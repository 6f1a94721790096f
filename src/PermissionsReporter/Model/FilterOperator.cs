/*
 * Lists ten byte-backed comparison operators, valued 0 through 9, each tagged with a resource key
 * for its localized label. Most come as a test paired with its negation. There is no Order
 * attribute here, so declaration order is the only ordering the members carry.
 */
using PermissionsReporter.Core.Utility;
namespace PermissionsReporter.Model
{
	public enum FilterOperator : byte
	{
		[LocalizedDescription("FilterOperatorIsEqualTo", typeof(Strings.EnumStrings))] 
		IsEqualTo,
		[LocalizedDescription("FilterOperatorIsNotEqualTo", typeof(Strings.EnumStrings))] 
		IsNotEqualTo,
		[LocalizedDescription("FilterOperatorContains", typeof(Strings.EnumStrings))] 
		Contains,
		[LocalizedDescription("FilterOperatorDoesNotContain", typeof(Strings.EnumStrings))] 
		DoesNotContain,
		/// <summary>
		/// The begins and ends tests are not declared beside their negations. BeginsWith is 4 and
		/// EndsWith 5, while DoesNotBeginWith is 6 and DoesNotEndWith 7.
		/// </summary>
		[LocalizedDescription("FilterOperatorBeginsWith", typeof(Strings.EnumStrings))] 
		BeginsWith,
		[LocalizedDescription("FilterOperatorEndsWith", typeof(Strings.EnumStrings))] 
		EndsWith,
		[LocalizedDescription("FilterOperatorDoesNotBeginWith", typeof(Strings.EnumStrings))] 
		DoesNotBeginWith,
		[LocalizedDescription("FilterOperatorDoesNotEndWith", typeof(Strings.EnumStrings))] 
		DoesNotEndWith,
		[LocalizedDescription("FilterOperatorMatchesWildcardPattern", typeof(Strings.EnumStrings))] 
		MatchesWildcardPattern,
		[LocalizedDescription("FilterOperatorDoesNotMatchWildcardPattern", typeof(Strings.EnumStrings))] 
		DoesNotMatchWildcardPattern,
	}
}
