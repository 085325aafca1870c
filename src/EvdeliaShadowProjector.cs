/*
 * Renders the assigned actor into a small square depth image through an orthographic view, then
 * blurs it twice into a texture shown by a RawImage. It renders once every three frames. The view
 * sits 10 units below this transform and looks along its local up axis. The depth buffer is spread
 * by the depth-blur shader into a temporary texture at the final size. The gather-blur shader then
 * smooths that texture into the persistent output texture.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EVDELIA;
using EVDELIA.Interface;

public class EvdeliaShadowProjector : MonoBehaviour
{
    [Header("In/Out Objects")]
    public RawImage image;
    public EvdeliaActor actor;

    [Header("Shaders")]
    public Shader depthBlurShader;
    public Shader gatherBlurShader;

    [Header("Render Sizes")]
    public int evdeliaRenderSize = 64;
    public int finalRenderSize = 32;

    /// <summary>
    /// Half-width of the orthographic view before scaling by lossyScale.x.
    /// </summary>
    public float viewportSize = 1f;

    [Header("Blur Variables")]
    public int spreadIterations = 1;
    public float spreadSize = 2f;

    public int gatherIterations = 3;
    public float gatherSize = 1f;


    private Material depthBlur;
    private Material gatherBlur;

    /// <summary>
    /// Each render takes its viewport from this swap chain, built with a count of 2.
    /// </summary>
    EvdeliaViewportSwapChain viewportSwapChain = new EvdeliaViewportSwapChain(2);

    RenderTexture imageTexture;

    EvdeliaFrameBufferInterface framebuffer;

    /// <summary>
    /// Despite the name, this holds the first frame on which the next render may happen.
    /// </summary>
    int lastFrameRendered;

    void Start()
    {
        // Linear ARGB32 with no depth buffer; this component owns it and destroys it in OnDestroy
        // along with both materials.
        imageTexture = new RenderTexture(finalRenderSize, finalRenderSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        image.texture = imageTexture;

        framebuffer = new EvdeliaFrameBufferInterface();

        depthBlur = new Material(depthBlurShader);
        gatherBlur = new Material(gatherBlurShader);
    }

    void OnDestroy()
    {
        Destroy(imageTexture);
        Destroy(depthBlur);
        Destroy(gatherBlur);
    }

    void LateUpdate()
    {
        // Throttle: a render at frame 10 stores 13, so frames 11 and 12 return here and frame 13
        // renders again.
        if (lastFrameRendered > Time.frameCount)
            return;

        lastFrameRendered = Time.frameCount + 3;

        // Only render what we need
        if (actor == null)
        {
            // The throttle value is already advanced, so a missing actor is also only rechecked
            // every third frame.
            image.gameObject.SetActive(false);
            return;
        }
        image.gameObject.SetActive(true);

        // For example, viewportSize 1 with lossyScale.x 2 gives an orthographic box from -2 to 2
        // on both axes.
        float size = viewportSize * transform.lossyScale.x;
        float near = 0.3f;
        float far = 100;

        // Compute desired viewport in EVDELIA world space
        framebuffer.Resize(evdeliaRenderSize, evdeliaRenderSize);

        Vector3 pos = transform.position;
        pos += transform.up * -10;
        // The transform is rotated and restored at once, only to read the rotation tilted -90
        // degrees about local X without leaving the object turned.
        var ogRotation = transform.rotation;
        transform.Rotate(-90, 0, 0);
        var fixedRotation = transform.rotation;
        transform.rotation = ogRotation;

        var viewMat = Matrix4x4.TRS(pos, fixedRotation, Vector3.one).inverse;

        // Flipping Z matches Unity's camera-space convention, where the view looks down negative
        // Z.
        var mirrorMat = Matrix4x4.Scale(new Vector3(1, 1, -1));
        viewMat = mirrorMat * viewMat;

        var projMat = Matrix4x4.Ortho(-size, size, -size, size, near, far);

        // The true flag asks for the projection adjusted for rendering into a render texture on
        // the current graphics API.
        EvdeliaViewportInterface vpif = viewportSwapChain.NextViewport(viewMat, GL.GetGPUProjectionMatrix(projMat, true), near, far, 0, 0, evdeliaRenderSize, evdeliaRenderSize);
        vpif.SetFrameBuffer(framebuffer);

        EvdeliaStaticInterface.Self().RenderActor(actor.actorInterface, vpif);

        // Blur DEPTH buffer to create color buffer
        depthBlur.SetTexture("_DepthTex", framebuffer.renderDepthBuffer);
        depthBlur.SetFloat("_WH", evdeliaRenderSize);
        depthBlur.SetFloat("_Iter", spreadIterations);
        depthBlur.SetFloat("_Off", spreadSize);

        // Temporary texture; it must be released at the end of this method.
        var halfImage = RenderTexture.GetTemporary(finalRenderSize, finalRenderSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);

        // Get a blurry image into halfImage
        Graphics.Blit(framebuffer.renderColourBuffer, halfImage, depthBlur);


        // The second pass gets the intermediate texture's width, not evdeliaRenderSize.
        gatherBlur.SetFloat("_WH", halfImage.width);
        gatherBlur.SetFloat("_Iter", gatherIterations);
        gatherBlur.SetFloat("_Off", gatherSize);

        // Blur the blur to make it even more blurry and remove some blurring artifacts
        Graphics.Blit(halfImage, imageTexture, gatherBlur);

        RenderTexture.ReleaseTemporary(halfImage);

    }
}
