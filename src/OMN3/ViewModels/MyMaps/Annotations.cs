using System;

namespace OMN3.ViewModels.MyMaps
{
	/// <summary>
	/// Indicates that the value of the marked type (or its derivatives)
	/// cannot be compared using '==' or '!=' operators and <c>Equals()</c>
	/// should be used instead. However, using '==' or '!=' for comparison
	/// with <c>null</c> is always permitted.
	/// </summary>
	/// <example><code>
	/// [CannotApplyEqualityOperator]
	/// class NoEquality { }
	/// class UsesNoEquality {
	///		public void Test() {
	///			var ca1 = new NoEquality();
	///			var ca2 = new NoEquality();
	///			if (ca1 != null) { } // OK
	///			bool condition = ca1 == ca2; // Warning
	///		}
	/// }
	/// </code></example>
	[AttributeUsage(
		AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute
	{
	}
	/// <summary>
	/// When applied to a target attribute, specifies a requirement for any type to which
	/// the attribute is applied to be derived from <paramref name="baseType"/>.
	/// </summary>
	/// <remarks>
	/// Consider the following hierarchy of attributes:
	/// <code>
	/// [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
	/// [MeansImplicitUse]
	/// [BaseTypeRequired(typeof(Controller))]
	/// public class ControllerAttribute : Attribute { }
	/// 
	/// [ControllerAttribute]
	/// public class ScientificController : Controller { }
	/// 
	/// [ControllerAttribute]
	/// public class CityController : Controller { }
	///			
	/// // Warning: a class marked with [Controller] must be derived from Controller
	/// [ControllerAttribute]
	/// public class RandomClass { }
	/// </code>
	/// </remarks>
	/// <param name="baseType"></param>
	[AttributeUsage(
		AttributeTargets.Class,
		AllowMultiple = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		/// <summary>
		/// AllowMultiple = true lets one attribute class require several base types. This class
		/// marks itself with typeof(Attribute), so any class it is applied to must derive from
		/// Attribute.
		/// </summary>
		public BaseTypeRequiredAttribute([NotNull] Type baseType)
		{
			BaseType = baseType;
		}

		[NotNull]
		public Type BaseType { get; }
	}

	/// <summary>
	/// Marks an attribute whose targets are used implicitly, with the given targets.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.GenericParameter)]
	public sealed class MeansImplicitUseAttribute : Attribute
	{
		public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags)
		{
			TargetFlags = targetFlags;
		}

		public ImplicitUseTargetFlags TargetFlags { get; }
	}
}
