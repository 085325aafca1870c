// Stands in for the TypeReferences package's ClassExtendsAttribute (the inspector's type filter).
using System;

namespace TypeReferences
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class ClassExtendsAttribute : Attribute
	{
		/// <summary>
		/// Only classes deriving from baseType may be picked.
		/// </summary>
		public ClassExtendsAttribute(Type baseType)
		{
		}
	}
}
