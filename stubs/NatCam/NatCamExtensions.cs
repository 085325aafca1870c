// Stands in for NatCam's extension methods (NatCamU.Extensions).
using System.Collections;
using UnityEngine;

namespace NatCamU.Extensions
{
	public static class NatCamExtensions
	{
		/// <summary>
		/// Runs the routine as a coroutine of the given behaviour.
		/// </summary>
		public static void Invoke(this IEnumerator routine, MonoBehaviour behaviour)
		{
			behaviour.StartCoroutine(routine);
		}
	}
}
