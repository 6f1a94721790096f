/*
 * Carries one arbitrary object, defaulting to null, in the Data dependency property of a
 * Freezable, so it can be bound and set like any dependency property.
 */
using System;
using System.Windows;

namespace Views;

public sealed class DataHolder : Freezable {
    public DataHolder() {
    }

    public static readonly DependencyProperty DataProperty = DependencyProperty.Register(name: nameof(DataHolder.Data), propertyType: typeof(Object), ownerType: typeof(DataHolder), typeMetadata: new UIPropertyMetadata(defaultValue: null));

    protected override Freezable CreateInstanceCore() { return new DataHolder(); }

    public Object? Data {
        get => this.GetValue(dp: DataHolder.DataProperty);
        set => this.SetValue(dp: DataHolder.DataProperty, value: value);
    }
}
