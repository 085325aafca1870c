// Stands in for NatCam's documentation attributes (NatCamU.Internals).
using System;

namespace NatCamU.Internals
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class NCDocAttribute : Attribute
	{
		public NCDocAttribute(int id)
		{
		}

		public NCDocAttribute(int id, int reference)
		{
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class NCRefAttribute : Attribute
	{
		public NCRefAttribute(int id)
		{
		}
	}
}
