// Stands in for NatCam's enums used by NatCamPreview.
namespace NatCamU
{
	public enum FocusMode
	{
		TapToFocus,
		HybridFocus,
	}

	public enum ZoomMode
	{
		DigitalZoomAsFallback,
		ForceDigitalZoomOnly,
		ForceOpticalZoomOnly,
	}

	public enum ResetMode
	{
		Snap,
		Tween,
	}

	public enum TransformMode
	{
		VertexTransform,
		GraphicTransform,
	}

	public enum ScaleMode
	{
		FixedWidthVariableHeight,
		FixedHeightVariableWidth,
		FillView,
		FillScreen,
		None,
	}
}
