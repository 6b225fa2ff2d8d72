// Stand-in for MonoMac's binding attributes and the binding generator's API-definition attributes
// (MonoMac.Foundation / MonoMac.ObjCRuntime): Export names a member's selector, Register a class's
// Objective-C name, Model marks a protocol class whose members answer only where a subclass
// overrides them.
using System;

namespace MonoMac.Foundation
{
	[AttributeUsage (AttributeTargets.All)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public string Selector { get; private set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name) : this (name, false)
		{
		}

		/// <summary>isWrapper: the class binds a native class of that name instead of defining one (unread here).</summary>
		public RegisterAttribute (string name, bool isWrapper)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ModelAttribute : Attribute
	{
	}

	/// <summary>Thrown by a protocol class's own members, which a subclass must override.</summary>
	public class You_Should_Not_Call_base_In_This_Method : Exception
	{
	}
}

namespace MonoMac.ObjCRuntime
{
	[AttributeUsage (AttributeTargets.Interface | AttributeTargets.Class)]
	public sealed class BaseTypeAttribute : Attribute
	{
		public BaseTypeAttribute (Type baseType)
		{
			BaseType = baseType;
		}

		public Type BaseType { get; private set; }
	}

	[AttributeUsage (AttributeTargets.All)]
	public sealed class NullAllowedAttribute : Attribute
	{
	}
}
