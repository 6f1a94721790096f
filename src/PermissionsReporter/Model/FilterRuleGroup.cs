/*
 * Holds one node of the filter tree: a list of rules and a list of nested groups, joined by
 * FilterLogicalOperator, with a parent link back up. The Add methods set the child's ParentGroup
 * before adding it, and FilterRule reads its logical operator from that parent. Relay commands let
 * the UI add sibling or child groups, add rules and remove the group. Recursive queries walk the
 * whole subtree, and PruneUnconfiguredRules trims it from the bottom up.
 */
using Telerik.Windows.Controls;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Strings;
using System.Windows.Data;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using PermissionsReporter.Utility;
using Views;
using System.Runtime.Serialization;
using System.Collections;


namespace PermissionsReporter.Model;

public class FilterRuleGroup : ObservableObject
{
	public FilterRuleGroup()
	{
		ParentGroup = null;
		AddGroupCommand = new RelayCommand(AddSiblingGroup);
		AddChildGroupCommand = new RelayCommand(AddChildGroup);
		AddConditionCommand = new RelayCommand(AddRule);
		RemoveGroupCommand = new RelayCommand(RemoveGroup);
		ChildRules = new();
		ChildGroups = new();
		FilterLogicalOperator = FilterLogicalOperator.And;
	}

	public FilterRuleGroup(FilterRuleGroup parentGroup) : this()
	{
		ParentGroup = parentGroup;
	}

	[IgnoreDataMember]
	public RelayCommand AddGroupCommand { get; }

	[IgnoreDataMember]
	public RelayCommand AddChildGroupCommand { get; }

	[IgnoreDataMember]
	public RelayCommand AddConditionCommand { get; }

	[IgnoreDataMember]
	public RelayCommand RemoveGroupCommand { get; }

	[IgnoreDataMember]
	public IList CompositeChildren
	{
		get
		{
			// A new container is built on every read. It wraps the live rule and group
			// collections, so rules are listed first and groups after them.
			var container = new CompositeCollection();
			container.Add(new CollectionContainer() { Collection = ChildRules });
			container.Add(new CollectionContainer() { Collection = ChildGroups });
			return container;
		}
	}

	public FilterRuleGroup? ParentGroup { get; set; }
	[IgnoreDataMember]
	public bool IsRoot => ParentGroup == null;
	[IgnoreDataMember]
	public bool IsNotRoot => !IsRoot;

	public ObservableDispatchedCollection<FilterRule> ChildRules { get; set; }
	public ObservableDispatchedCollection<FilterRuleGroup> ChildGroups { get; set; }
	public FilterLogicalOperator FilterLogicalOperator { get; set; }

	/// <summary>
   /// Recursive method to see if this group or any sub group has a rule
   /// </summary>
   public static bool IsScanFilterRulePresent(FilterRuleGroup filterRuleGroup)
   {
      // Returns true if a rule exists at any depth; a tree made only of empty groups gives false.
      return filterRuleGroup.ChildRules.Count > 0 ||
             filterRuleGroup.ChildGroups.Any(IsScanFilterRulePresent);
   }

	// Clears all child groups and rules. Adds one empty group.
	public void Reset()
	{
		ChildGroups.Clear();
		ChildRules.Clear();
		// The new group is parented to this one, leaving the tree with one empty group rather than
		// none.
		ChildGroups.Add(new FilterRuleGroup(this));
	}

	public bool HasGroupMemberTargetRules()
	{
		// Matches the five InGroup criteria, the same set as
		// FilterRule.RequiresGroupMemberMatching, searched through every nested group.
		return ChildRules.Any(e => e.FilterCriteria switch
		    {
		       FilterCriteria.AccountNameInGroup
		       or FilterCriteria.AccountSidInGroup
		       or FilterCriteria.DisplayNameInGroup
		       or FilterCriteria.AccountEnabledInGroup
		       or FilterCriteria.AccountTypeInGroup => true,
		       _ => false
		    })
		    || ChildGroups.Any(e => e.HasGroupMemberTargetRules());
	}

	public static bool RequiresGroupMemberExpansion(FilterRuleGroup filterRuleGroup)
	{
		return filterRuleGroup.ChildRules.Any(e => e.RequiresGroupMemberExpansion())
		    || filterRuleGroup.ChildGroups.Any(RequiresGroupMemberExpansion);
	}

	public bool HasUnconfiguredRules()
	{
		return ChildRules.Any(e => !e.IsConfigured()) || ChildGroups.Any(e => e.HasUnconfiguredRules());
	}

	public void PruneUnconfiguredRules()
	{
		// Walks backwards so that RemoveAt does not shift entries still to be checked.
		for (int i = ChildRules.Count - 1; i >= 0; i--)
		{
			if (!ChildRules[i].IsConfigured())
			{
				ChildRules.RemoveAt(i);
			}
		}

		for (int i = ChildGroups.Count - 1; i >= 0; i--)
		{
			FilterRuleGroup group = ChildGroups[i];
			// Children are pruned first, so a group left empty is removed and the emptiness
			// cascades upward. For example, with root, G1 and G2 holding one blank-string rule, G2
			// loses the rule and is removed, then G1 is empty and is removed too. The group this
			// is called on is never removed itself.
			group.PruneUnconfiguredRules();
			if (group.ChildRules.Count == 0 && group.ChildGroups.Count == 0)
			{
				ChildGroups.RemoveAt(i);
			}
		}
	}

	public void AddSiblingGroup()
	{
		// The root has no parent to add a sibling to, so it does nothing.
		if (IsRoot || ParentGroup == null)
		{
			return;
		}

		ParentGroup.AddChildGroup();
	}

	public void AddChildGroup(FilterRuleGroup ruleGroup)
	{
		ruleGroup.ParentGroup = this;
		ChildGroups.Add(ruleGroup);
	}

	public void AddChildGroup()
	{
		ChildGroups.Add(new FilterRuleGroup(this));
	}

	public void AddRule(FilterRule rule)
	{
		rule.ParentGroup = this;
		ChildRules.Add(rule);
	}

	public void AddRule()
	{
		AddRule(new FilterRule(this));
	}

	public void RemoveChildren()
	{
		ChildRules.Clear();
		ChildGroups.Clear();

	}

	public void RemoveRule(FilterRule filterRule)
	{
		ChildRules.Remove(filterRule);
	}

	public void RemoveGroup()
	{
		// Only non-empty groups ask for confirmation, and only an explicit false cancels. With no
		// IDialogService registered, the null result compares unequal to false and removal goes
		// ahead.
		if (ChildRules.Count > 0 || ChildGroups.Count > 0)
		{
			IDialogService? dialogService = AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>();
			if (dialogService?.ConfirmAction(DialogStrings.RemoveRuleGroupConfirm, null) == false)
			{
				return;
			}
		}

		if (ParentGroup != null)
		{
			ParentGroup.RemoveGroup(this);
		}
		else
		{
			// The root cannot be detached from a parent, so removing it just empties it.
			RemoveChildren();
		}
	}

	public void RemoveGroup(FilterRuleGroup group)
	{
		ChildGroups.Remove(group);
	}

	public override bool Equals(object? obj)
	{
		if (obj is null)
		{
			return false;
		}
		if (ReferenceEquals(this, obj))
		{
			return true;
		}
		return obj.GetType() == GetType() && Equals((FilterRuleGroup)obj);
	}

	protected bool Equals(FilterRuleGroup other)
	{
		// ParentGroup is not compared, so equality is structural: the same operator, and child
		// rules and groups matched through NullRespectingSequenceEqual.
		return FilterLogicalOperator == other.FilterLogicalOperator && ChildRules.NullRespectingSequenceEqual(other.ChildRules) && ChildGroups.NullRespectingSequenceEqual(other.ChildGroups);
	}

	public override int GetHashCode()
	{
		HashCode hashCode = new HashCode();
		hashCode.Add(FilterLogicalOperator);
		
		// Each child's own GetHashCode is folded in, so the hash recurses through the whole
		// subtree.
		for (var i = 0;i < ChildRules.Count;i++)
		{
			FilterRule f = ChildRules[i];
			hashCode.Add(f);
		}

		for (var i = 0;i < ChildGroups.Count;i++)
		{
			FilterRuleGroup f = ChildGroups[i];
			hashCode.Add(f);
		}

		return hashCode.ToHashCode();
	}
}
