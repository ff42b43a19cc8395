// Stand-in for Realm: the attributes the app's data objects carry.
using System;

namespace Realms
{
    /// <summary>Marks the property whose value identifies an object; Find and Add(update) look objects up by it.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>Linker hint on Android; nothing to keep here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;

        public bool Conditional;
    }

    /// <summary>Names the helper that copies a woven object into a realm.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WovenAttribute : Attribute
    {
        public WovenAttribute(Type helperType)
        {
            HelperType = helperType;
        }

        public Type HelperType { get; }
    }

    /// <summary>Marks a property that stores its value in the realm while the object is managed.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WovenPropertyAttribute : Attribute
    {
    }
}
