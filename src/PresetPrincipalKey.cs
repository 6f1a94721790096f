/*
 * Immutable pair of a filter preset and a principal, meant as a dictionary or set key. Presets are
 * compared with == and principals by reference, so two identical-looking principal objects give
 * different keys.
 */
using System.Runtime.CompilerServices;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;

/// <summary>
/// Lookup key made of a filter preset and a principal; principals are compared by reference.
/// </summary>
public readonly struct PresetPrincipalKey : IEquatable<PresetPrincipalKey> {
    private readonly FilterRulePreset preset;
    private readonly SecurityPrincipalDetails principal;

    public PresetPrincipalKey(FilterRulePreset preset, SecurityPrincipalDetails principal) {
        this.preset = preset;
        this.principal = principal;
    }

    public FilterRulePreset GetPreset() {
        return this.preset;
    }

    public SecurityPrincipalDetails GetPrincipal() {
        return this.principal;
    }

    public override bool Equals(object obj) {
        if (obj is PresetPrincipalKey other) {
            return this.Equals(other);
        }
        return false;
    }

    public bool Equals(PresetPrincipalKey other) {
        // A null principal equals only another null principal.
        return this.GetPreset() == other.GetPreset() && ReferenceEquals(this.GetPrincipal(), other.GetPrincipal());
    }

    public override int GetHashCode() {
        // RuntimeHelpers.GetHashCode ignores any GetHashCode override, which keeps the hash
        // consistent with the reference comparison in Equals.
        return HashCode.Combine(this.GetPreset(), RuntimeHelpers.GetHashCode(this.GetPrincipal()));
    }
}
