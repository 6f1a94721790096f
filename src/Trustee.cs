/*
 * Value type pairing a security identifier with an account name, with equality, hashing and
 * deconstruction over both fields and a custom text form.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;

public struct Trustee : IEquatable<Trustee>
{
    private SecurityIdentifier _securityIdentifier;

    public Trustee(SecurityIdentifier securityIdentifier, string accountName)
    {
        _securityIdentifier = securityIdentifier;
        AccountName = accountName;
    }

    public readonly SecurityIdentifier GetSecurityIdentifier()
    {
        return _securityIdentifier;
    }

    /// <summary>
    /// Mutates only this copy of the struct; copies already stored elsewhere keep their old SID.
    /// </summary>
    public void SetSecurityIdentifier(SecurityIdentifier value)
    {
        _securityIdentifier = value;
    }

    public string AccountName
    {
        get;
        set;
    }

    /// <summary>
    /// Produces text such as {EqualityContractSidS-1-5-18, AccessControlTypeSYSTEM }: labels are
    /// joined to their values without separators, and because PrintMembers always returns true, the
    /// space before the closing brace is always added.
    /// </summary>
    public override readonly string ToString()
    {
        StringBuilder stringBuilder = new("{");
        stringBuilder.Append("EqualityContract");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
    
    private readonly bool PrintMembers(StringBuilder stringBuilder)
    {
        stringBuilder.Append("Sid");
        stringBuilder.Append(GetSecurityIdentifier());
        stringBuilder.Append(", ");
        stringBuilder.Append("AccessControlType");
        stringBuilder.Append(AccountName);
        return true;
    }

    public static bool operator !=(Trustee left, Trustee right)
    {
        return !(left == right);
    }

    public static bool operator ==(Trustee left, Trustee right)
    {
        return left.Equals(right);
    }

    public override readonly int GetHashCode()
    {
        // Multiplies the SID hash by a fixed constant and adds the name hash; null members
        // contribute zero through the default comparers.
        return EqualityComparer<SecurityIdentifier>.Default.GetHashCode(_securityIdentifier) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AccountName);
    }

    public override readonly bool Equals(object? obj)
    {
        return obj is Trustee other && Equals(other);
    }

    public readonly bool Equals(Trustee other)
    {
        // Both the SID and the account name must match, so two default Trustees with null fields
        // compare equal.
        return EqualityComparer<SecurityIdentifier>.Default.Equals(_securityIdentifier, other._securityIdentifier) && EqualityComparer<string>.Default.Equals(AccountName, other.AccountName);
    }

    public readonly void Deconstruct(out SecurityIdentifier securityIdentifier, out string accountName)
    {
        securityIdentifier = GetSecurityIdentifier();
        accountName = AccountName;
    }
}
