// Stand-in for the attributes of VisualHint.SmartPropertyGrid (a commercial property grid that no
// package registry serves): the ones Settings.cs puts on its properties. The grid stand-in reads
// them when it lists the properties of its SelectedObject.
using System;

namespace VisualHint.SmartPropertyGrid
{
    /// <summary>
    /// Places a property in a category; the grid shows categories by ascending order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SortedCategoryAttribute : Attribute
    {
        public SortedCategoryAttribute(string category, int order)
        {
            Category = category;
            Order = order;
        }

        public string Category { get; }

        public int Order { get; }
    }

    /// <summary>
    /// The position of a property within its category; the grid shows properties by ascending order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SortedPropertyAttribute : Attribute
    {
        public SortedPropertyAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    /// <summary>
    /// A validator the grid runs on each new value of the property before it stores it. The
    /// arguments go to the validator's constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PropertyValidatorAttribute : Attribute
    {
        public PropertyValidatorAttribute(Type validatorType, params object[] arguments)
        {
            ValidatorType = validatorType;
            Arguments = arguments;
        }

        public Type ValidatorType { get; }

        public object[] Arguments { get; }
    }

    /// <summary>
    /// The strings shown for the values of a bool or enum property, in the order of its standard
    /// values (for a bool: true, then false; for an enum: its members by value).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyValueDisplayedAsAttribute : Attribute
    {
        public PropertyValueDisplayedAsAttribute(string[] strings)
        {
            Strings = strings;
        }

        public string[] Strings { get; }
    }

    /// <summary>
    /// How the value is edited: "checkbox" gives a [Flags] enum a list of check boxes, "editupdown"
    /// gives a number an up-down control.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyFeelAttribute : Attribute
    {
        public PropertyFeelAttribute(string feel)
        {
            Feel = feel;
        }

        public string Feel { get; }
    }

    /// <summary>
    /// How the value is drawn; carried as metadata only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyLookAttribute : Attribute
    {
        public PropertyLookAttribute(Type lookType)
        {
            LookType = lookType;
        }

        public Type LookType { get; }
    }

    /// <summary>
    /// The look of a value drawn as check boxes, named by PropertyLookAttribute.
    /// </summary>
    public class PropertyCheckboxLook
    {
    }

    /// <summary>
    /// An identifier of the property, unique within the grid; carried as metadata only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyIdAttribute : Attribute
    {
        public PropertyIdAttribute(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
