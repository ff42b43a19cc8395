/*
 * Declares attribute classes that hold no logic of their own. Each one uses AttributeUsage to fix
 * which declarations it may mark, whether it may repeat and whether it passes to derived members.
 * Some keep their constructor or named arguments in properties for whatever inspects the metadata.
 * Nothing in these classes checks the marked code, so applying one changes no behaviour at run
 * time.
 */
using System;

namespace OMN3.ViewModels.MyMaps
{
    /// <summary>
    /// May mark methods, parameters, properties, delegates, fields and events, once each. Inherited
    /// = true lets inherited-attribute lookups on overriding members and derived types find it.
    /// NotNull below has exactly the same usage.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | 
        AttributeTargets.Property |
        AttributeTargets.Delegate | 
        AttributeTargets.Field | 
        AttributeTargets.Event, 
        AllowMultiple = false, Inherited = true)]
    public sealed class CanBeNullAttribute : Attribute { }

    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | 
        AttributeTargets.Property | 
        AttributeTargets.Delegate | 
        AttributeTargets.Field |
        AttributeTargets.Event,
        AllowMultiple = false, Inherited = true)]
    public sealed class NotNullAttribute : Attribute { }

    /// <summary>
    /// Enumerable items are not null.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter |
        AttributeTargets.Property | 
        AttributeTargets.Delegate |  
        AttributeTargets.Field,
        AllowMultiple = false, Inherited = true)]
    public sealed class ItemNotNullAttribute : Attribute { }

    /// <summary>
    /// Same targets as ItemNotNull above, which, unlike the two attributes before it, leaves out
    /// events.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter |
        AttributeTargets.Property | 
        AttributeTargets.Delegate | 
        AttributeTargets.Field,
        AllowMultiple = false, Inherited = true)]
    public sealed class ItemCanBeNullAttribute : Attribute { }

    /// <summary>
    /// Parameters only, at most once per parameter; the class stores nothing.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Parameter,
        AllowMultiple = false)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// Methods only; ParameterName keeps the optional constructor argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// ParameterName stays null when this overload is used.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute() { }
        public NotifyPropertyChangedInvocatorAttribute(string parameterName) { ParameterName = parameterName; }

        public string ParameterName { get; }
    }

    /// <summary>
    /// Allowed on every kind of target, with the AttributeUsage defaults for repetition and
    /// inheritance.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Chains to the bool overload, so a bare [LocalizationRequired] means Required is true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }
        public LocalizationRequiredAttribute(bool required) { Required = required; }

        public bool Required { get; }
    }

    [AttributeUsage(
        AttributeTargets.Parameter,
        AllowMultiple = false)]
    public sealed class InstantHandleAttribute : Attribute { }

    [AttributeUsage(
        AttributeTargets.Method,
        AllowMultiple = false)]
    public sealed class PureAttribute : Attribute { }

    [AttributeUsage(
        AttributeTargets.Parameter,
        AllowMultiple = false)]
    public sealed class PathReferenceAttribute : Attribute
    {
        /// <summary>
        /// BasePath stays null with this overload.
        /// </summary>
        public PathReferenceAttribute() { }

        /// <summary>
        /// The basePath parameter carries this same attribute, which is allowed because the class
        /// targets parameters.
        /// </summary>
        public PathReferenceAttribute([PathReference] string basePath) { BasePath = basePath; }

        public string BasePath { get; }
    }

    /// <summary>
    /// For declaring public API 
    /// </summary>
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class PublicAPIAttribute : Attribute
    {
        /// <summary>
        /// PublicAPI has no AttributeUsage of its own, so the language defaults apply: any target,
        /// once per target, inherited. Comment stays null with this overload.
        /// </summary>
        public PublicAPIAttribute() { }
        /// <summary>
        /// The comment text is stored as given; the NotNull mark on the parameter is itself only
        /// metadata.
        /// </summary>
        public PublicAPIAttribute([NotNull] string comment) { Comment = comment; }

        public string Comment { get; }
    }

    [AttributeUsage(
        AttributeTargets.Method,
        AllowMultiple = false)]
    public sealed class SourceTemplateAttribute : Attribute { }

    /// <summary>
    /// Methods and parameters, repeatable. It has no constructor arguments, so its three properties
    /// are filled through named arguments where the attribute is applied.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | 
        AttributeTargets.Parameter, 
        AllowMultiple = true)]
    public sealed class MacroAttribute : Attribute
    {
        public string Expression { get; set; }

        /// <summary>
        /// Editable is an int rather than a bool, and the class puts no range on it.
        /// </summary>
        public int Editable { get; set; }

        public string Target { get; set; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, 
        AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Assembly-level and repeatable, so several format strings can be registered; the string
        /// is stored unchanged. The five sibling location-format attributes below follow the same
        /// pattern.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format) { Format = format; }

        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, 
        AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format) { Format = format; }

        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly,
        AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format) { Format = format; }

        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, 
        AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        public AspMvcMasterLocationFormatAttribute(string format) { Format = format; }

        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, 
        AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcPartialViewLocationFormatAttribute(string format) { Format = format; }

        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, 
        AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        public AspMvcViewLocationFormatAttribute(string format) { Format = format; }

        public string Format { get; }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcActionAttribute : Attribute
    {
        /// <summary>
        /// AnonymousProperty stays null with this overload.
        /// </summary>
        public AspMvcActionAttribute()
        { }

        public AspMvcActionAttribute(string anonymousProperty)
        { AnonymousProperty = anonymousProperty; }

        public string AnonymousProperty { get; }
    }
}
