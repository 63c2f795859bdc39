/*
 * Drives a child camera that renders the scene's depth at half the main camera's resolution with a
 * replacement shader. The result is published as the global texture _CameraDepthTextureHalf. Each
 * frame it copies the parent camera's field of view and far plane, and it rebuilds the texture
 * whenever the parent's pixel size changes. The child needs a target texture assigned beforehand.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DepthCamera : MonoBehaviour
{

	private Camera camera;
	private Camera mainCamera;
	private int lastWidth;
	private int lastHeight;

	public Shader depthShader;

	void Start()
	{

		this.camera = GetComponent<Camera>();
		this.mainCamera = transform.parent.GetComponent<Camera>();

		this.camera.aspect = this.mainCamera.aspect;
		this.camera.renderingPath = RenderingPath.VertexLit;
		// The RenderType tag picks, for each object, the matching subshader of depthShader.
		this.camera.SetReplacementShader(this.depthShader, "RenderType");
		this.camera.allowMSAA = this.mainCamera.allowMSAA;
		this.camera.targetTexture.Release();
		this.camera.targetTexture.depthStencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.D16_UNorm;
		// A 1920×1080 main camera gives a 960×540 depth texture.
		this.camera.targetTexture.height = this.mainCamera.pixelHeight / 2;
		this.camera.targetTexture.width = this.mainCamera.pixelWidth / 2;
		this.camera.targetTexture.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);
		this.camera.targetTexture.Create();

		Shader.SetGlobalTexture("_CameraDepthTextureHalf", this.camera.targetTexture);

		this.lastHeight = Screen.height;
		this.lastWidth = Screen.width;
	}

	void LateUpdate()
	{

		// sync camera parameters
		this.camera.fieldOfView = this.mainCamera.fieldOfView;
		this.camera.farClipPlane = this.mainCamera.farClipPlane;

		// The texture is released before resizing because its size can change only while it is not
		// created.
		if (lastWidth != this.mainCamera.pixelWidth || this.lastHeight != this.mainCamera.pixelHeight)
        {
			this.camera.aspect = this.mainCamera.aspect;
			this.camera.targetTexture.Release();
			this.camera.targetTexture.height = this.mainCamera.pixelHeight / 2;
			this.camera.targetTexture.width = this.mainCamera.pixelWidth / 2;
			this.camera.targetTexture.Create();

			this.lastHeight = mainCamera.pixelHeight;
			this.lastWidth = this.mainCamera.pixelWidth;

		}
	}
}
