// Stands in for the TypeReferences package's ClassTypeReference (a serialisable System.Type).
using System;

namespace TypeReferences
{
	public class ClassTypeReference
	{
		public ClassTypeReference()
		{
		}

		public ClassTypeReference(Type type)
		{
			Type = type;
		}

		public Type Type { get; set; }
	}
}
