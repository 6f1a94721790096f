/*
 * Holds one note string that can be applied repeatedly to an assembly, property or field, and
 * exposes it read-only.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class NoteAttribute : Attribute
{
    private readonly string _note;

    public NoteAttribute([GeneralFlag] string note)
    {
        _note = note;
    }

    [GeneralFlag]
    public string Note => _note;
}
