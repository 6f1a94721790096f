/*
 * Holds one access-rule row, tagged with a reason for how it differs from the parent's
 * permissions, plus display values derived from it for binding. The constructor copies account,
 * SID, scope, rights, allow state and inheritance from a PermissionsItem. The name and SID setters
 * route values through a shared string cache. Display properties recompute their text and brushes
 * on every read, so nothing is cached or needs to be kept in sync.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// As a struct it is copied on assignment, so setting a property on a copy taken from a
    /// collection leaves the stored entry unchanged.
    /// </summary>
    public struct DifferenceSetEntry
    {
        private InclusionDifferenceReason reason;
        public InclusionDifferenceReason InclusionDiffReason
        {
            readonly get
            {
                return this.reason;
            }
            set
            {
                this.reason = value;
            }
        }

        private ApplyScope applyScope;
        /// <summary>
        /// Scope and rights use get/set methods rather than properties; the getters are readonly so
        /// the readonly display properties below can call them.
        /// </summary>
        public readonly ApplyScope GetApplyScope()
        {
            return this.applyScope;
        }
        public void SetApplyScope(ApplyScope applyScope)
        {
            this.applyScope = applyScope;
        }

        private bool? allow;
        public bool? Allow
        {
            readonly get
            {
                return this.allow;
            }
            set
            {
                this.allow = value;
            }
        }

        private bool isInherited;
        public bool IsInherited
        {
            readonly get
            {
                return this.isInherited;
            }
            set
            {
                this.isInherited = value;
            }
        }

        private FileSystemRights rights;
        public readonly FileSystemRights GetRights()
        {
            return this.rights;
        }
        public void SetRights(FileSystemRights rights)
        {
            this.rights = rights;
        }

        /// <summary>
        /// Maps the inheritance flag to the shared Inherited or NonInherited text.
        /// </summary>
        public string GetInheritedDescription()
        {
            if (!this.IsInherited)
            {
                return GlobalStrings.NonInherited;
            }
            return GlobalStrings.Inherited;
        }

        private string accountName;
        public string AccountName
        {
            // A null backing field, as in a default instance, reads as an empty string, so
            // bindings never see null.
            readonly get
            {
                return this.accountName ?? string.Empty;
            }
            set
            {
                // Stores whatever Intern returns from the AccountName-category cache, not the
                // passed value itself.
                this.accountName = StringCache.GetInstance(StringCacheCategory.AccountName, 255).Intern(value);
            }
        }

        private string sidString;
        public string SidString
        {
            readonly get
            {
                return this.sidString ?? string.Empty;
            }
            set
            {
                this.sidString = StringCache.GetInstance(StringCacheCategory.Sid, 255).Intern(value);
            }
        }

        public readonly string ReasonString
        {
            get
            {
                // None, and any value other than the two listed, falls through to Unknown.
                if (this.InclusionDiffReason == InclusionDifferenceReason.PermissionsLessThanParent)
                {
                    return StringLookup.chd(-492090289);
                }
                if (this.InclusionDiffReason == InclusionDifferenceReason.PermissionsMoreThanParent)
                {
                    return StringLookup.chd(-492090244);
                }
                return GlobalStrings.Unknown;
            }
        }

        public readonly SolidColorBrush BasicPermissionBackgroundColor
        {
            get
            {
                // Background and description both depend only on rights and scope, so two entries
                // with equal rights and scope show the same colour and text.
                return AccessClassifier.ajy(this.GetRights(), this.GetApplyScope());
            }
        }

        public readonly string BasicPermissionDescription
        {
            get
            {
                return AccessClassifier.akg(this.GetRights(), this.GetApplyScope());
            }
        }

        public readonly SolidColorBrush DescriptionForeGroundColor
        {
            get
            {
                // Derived from the background brush's colour, so it changes whenever the
                // background does.
                return AccessClassifier.ajz(this.BasicPermissionBackgroundColor.Color);
            }
        }

        public readonly string AllowDenyString
        {
            get
            {
                // Allow is three-state: null gives Unknown, false gives Deny, true gives Allow.
                if (this.Allow == null)
                {
                    return GlobalStrings.Unknown;
                }
                if (this.Allow == false)
                {
                    return GlobalStrings.Deny;
                }
                return GlobalStrings.Allow;
            }
        }

        public readonly string ScopeString
        {
            get
            {
                IReadOnlyDictionary<ApplyScope, string> scopes = AccessClassifier.ajs;
                ApplyScope applyScope = this.GetApplyScope();
                // A scope missing from the lookup yields Unknown instead of throwing.
                return scopes.GetValueOrDefault(applyScope, GlobalStrings.Unknown);
            }
        }

        public DifferenceSetEntry(InclusionDifferenceReason reason, PermissionsItem pi)
        {
            // Every backing field is assigned before any setter runs, because a struct constructor
            // must fully assign itself before calling its own members; the setters that follow
            // then route the name and SID through the string cache.
            this.applyScope = ApplyScope.None;
            this.allow = null;
            this.isInherited = false;
            this.rights = 0;
            this.accountName = null;
            this.sidString = null;
            this.InclusionDiffReason = reason;
            this.AccountName = pi.AccountName;
            this.SidString = pi.SidString;
            this.SetApplyScope(pi.fhg());
            this.SetRights(pi.fhi());
            this.Allow = pi.Allow;
            this.IsInherited = pi.IsInherited;
        }

        /// <summary>
        /// Byte-backed; None is the zero value, so a default entry has reason None.
        /// </summary>
        public enum InclusionDifferenceReason : byte
        {
            None,
            PermissionsLessThanParent,
            PermissionsMoreThanParent
        }
    }
}
