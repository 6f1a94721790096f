// Stand-in for Telerik UI for WPF (Telerik.Windows.Data.EnumMemberViewModel, EnumDataSource): lists the values of
// an enum type, each with its name and Description attribute text, for combo boxes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// One value of an enum: the boxed <see cref="Value"/>, its <see cref="Name"/>, and <see cref="DisplayName"/>
    /// (the Description attribute's text when the field has one, else the name).
    /// </summary>
    public class EnumMemberViewModel
    {
        public EnumMemberViewModel(object value, string name, string description)
        {
            Value = value;
            Name = name;
            Description = description;
        }

        public object Value { get; }

        public string Name { get; }

        public string Description { get; }

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(Description) ? Name : Description; }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Makes <see cref="EnumMemberViewModel"/> lists from enum types.
    /// </summary>
    public static class EnumDataSource
    {
        /// <summary>
        /// The values of <typeparamref name="TEnum"/> in declaration order, skipping fields marked
        /// [Browsable(false)].
        /// </summary>
        public static IEnumerable<EnumMemberViewModel> FromType<TEnum>()
        {
            return FromType(typeof(TEnum));
        }

        public static IEnumerable<EnumMemberViewModel> FromType(Type enumType)
        {
            Type type = Nullable.GetUnderlyingType(enumType) ?? enumType;
            if (!type.IsEnum)
            {
                throw new ArgumentException("The type is not an enum type.", nameof(enumType));
            }

            var members = new List<EnumMemberViewModel>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetCustomAttribute<BrowsableAttribute>()?.Browsable == false)
                {
                    continue;
                }

                string description = field.GetCustomAttribute<DescriptionAttribute>()?.Description;
                members.Add(new EnumMemberViewModel(field.GetValue(null), field.Name, description));
            }

            return members;
        }
    }
}
