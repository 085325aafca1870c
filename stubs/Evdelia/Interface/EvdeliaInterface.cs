// Stand-in for the EVDELIA SDK's EVDELIA.Interface layer (the native renderer and player API): it draws nothing, so frame buffers stay blank.
using System;
using System.Text;
using UnityEngine;

namespace EVDELIA.Interface
{
	/// <summary>
	/// The handle an actor gives the renderer.
	/// </summary>
	public class EvdeliaActorInterface
	{
	}

	public class EvdeliaFrameBufferInterface
	{
		public RenderTexture renderColourBuffer { get; private set; }

		public RenderTexture renderDepthBuffer { get; private set; }

		public void Resize(int width, int height)
		{
			if (this.renderColourBuffer != null && this.renderColourBuffer.width == width && this.renderColourBuffer.height == height)
			{
				return;
			}
			this.renderColourBuffer = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
			this.renderDepthBuffer = new RenderTexture(width, height, 24);
		}
	}

	public class EvdeliaViewportInterface
	{
		/// <summary>
		/// Nothing is drawn, so the viewport need not keep its target.
		/// </summary>
		public void SetFrameBuffer(EvdeliaFrameBufferInterface frameBuffer)
		{
		}
	}

	public class EvdeliaStaticInterface
	{
		private static readonly EvdeliaStaticInterface self = new EvdeliaStaticInterface();

		public static EvdeliaStaticInterface Self()
		{
			return self;
		}

		/// <summary>
		/// Draws nothing: there is no GPU here.
		/// </summary>
		public void RenderActor(EvdeliaActorInterface actor, EvdeliaViewportInterface viewport)
		{
		}
	}

	public static class EvdeliaPlayerInterfaceAPI
	{
		/// <summary>
		/// Writes the value for key into value, as a C buffer of valueLength characters would hold it
		/// (room kept for the terminating zero).
		/// </summary>
		public static void Player_GetInfo(string key, StringBuilder value, int valueLength)
		{
			string info;
			switch (key)
			{
			case "VERSION":
				info = "0.0-stand-in";
				break;
			case "GIT_HASH":
				info = "none";
				break;
			case "BUILD_DATE":
				info = "none";
				break;
			default:
				info = string.Empty;
				break;
			}
			value.Clear();
			value.Append(info, 0, Math.Min(info.Length, Math.Max(0, valueLength - 1)));
		}
	}
}
