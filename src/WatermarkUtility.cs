using UnityEngine;

/// <summary>
/// An image effect that the capture utilities add to the capturing camera for one photo. While it
/// is on the camera, every rendered frame is copied through overlayMaterial, which stamps
/// watermarkTexture over it. Videos get their watermark from the native GLCaptureOverlay instead.
/// </summary>
public class WatermarkUtility : MonoBehaviour
{
	public Material overlayMaterial;
	public Texture watermarkTexture;

	/// <summary>
	/// Without a material or a watermark the frame is copied unchanged.
	/// </summary>
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (overlayMaterial == null || watermarkTexture == null)
		{
			Graphics.Blit(source, destination);
			return;
		}

		overlayMaterial.SetTexture("_WatermarkTex", watermarkTexture);
		Graphics.Blit(source, destination, overlayMaterial);
	}
}
