// Stand-in for the EVDELIA SDK's EvdeliaViewportSwapChain: it hands out its viewports in turn.
using EVDELIA.Interface;
using UnityEngine;

namespace EVDELIA
{
	public class EvdeliaViewportSwapChain
	{
		private readonly EvdeliaViewportInterface[] viewports;

		private int next;

		public EvdeliaViewportSwapChain(int count)
		{
			this.viewports = new EvdeliaViewportInterface[count];
			for (int i = 0; i < count; i++)
			{
				this.viewports[i] = new EvdeliaViewportInterface();
			}
		}

		/// <summary>
		/// The camera arguments go unused: nothing is drawn.
		/// </summary>
		public EvdeliaViewportInterface NextViewport(Matrix4x4 view, Matrix4x4 projection, float near, float far, int x, int y, int width, int height)
		{
			EvdeliaViewportInterface viewport = this.viewports[this.next];
			this.next = (this.next + 1) % this.viewports.Length;
			return viewport;
		}
	}
}
