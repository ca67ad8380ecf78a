/*
 * Renders an off-screen preview of the active model for the image render settings. Start creates
 * hidden axis, bottom-plate and ground objects and copies the current viewport's raycast camera
 * and background clear settings into its own camera. It then takes the orbit parameters either
 * from the viewport (default camera preset) or from the named camera preset, and hooks the orbit
 * events so that each zoom, move or transform set re-renders and raises onChangePreview.
 * UpdateRenderTexture renders the camera once into a RenderTexture and copies the pixels into the
 * UITexture's Texture2D, and OnChangeImageSize fits that texture to the requested aspect. With the
 * default preset, OnDestroy copies the orbit state back to the viewport.
 */
using Viewport = Script.UI_Script.Viewport.Viewport;
using UnityEngine;
using System;
using System.IO;
using Script.Services;

public class RenderImage_Preview : MonoBehaviour {

	public delegate void VoidDelegate();
	public VoidDelegate onChangePreview;

	public UIWidget m_widget;

	public Camera m_camera;
	public UITexture m_texture;
	public OrbitControl m_orbitControl;

	/// <summary>
	/// Created lazily by UpdateRenderTexture at the UITexture size; it is released and nulled
	/// whenever the image size changes, and released on destroy.
	/// </summary>
	RenderTexture m_renderTexture;

	/// <summary>
	/// Last applied width/height ratio; it lets OnChangeImageSize skip work when the ratio has not
	/// changed, unless forced.
	/// </summary>
	float m_imageAspect;

	public Transform	m_lightPositionGuide;
	public Transform 	m_mainLight;
	public Transform 	m_subLight;

	public UISprite 	m_background;
	public UISprite 	m_transparent;

	public SBButton m_alignToCenter;

	private GameObject 	m_axisGO;
	private GameObject  m_axisBottomPlateGO;

	private GameObject 	m_groundGO;

	// Use this for initialization
	void Start () {
		// The flag stays set for as long as this component lives; OnDestroy clears it.
		DrawableElement.IsPreviewMode = true;

		m_axisGO = UnityEngine.Object.Instantiate(Resources.Load("RenderAnimAxis")) as GameObject;
		// Each helper object sits at the scene root and stays hidden until UpdateAnimAxis or
		// UpdateGround turns it on.
		m_axisGO.transform.SetParent(null);
		m_axisGO.SetActive(false);

		m_axisBottomPlateGO = UnityEngine.Object.Instantiate(Resources.Load("RenderAnimAxis")) as GameObject;
		m_axisBottomPlateGO.transform.SetParent(null);
		m_axisBottomPlateGO.SetActive(false);

		m_groundGO = UnityEngine.Object.Instantiate(Resources.Load("RenderGround")) as GameObject;
		m_groundGO.transform.SetParent(null);
		m_groundGO.SetActive(false);

		int tmpMask = m_camera.cullingMask;	//CopyFromでnグリッドが描画されなくなる不具合解消

		// CopyFrom overwrites every camera setting, so the clear settings, rect and restored
		// culling mask must come after it.
		m_camera.CopyFrom (ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera);

		Camera bgCamera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.BackgroundCamera;
		m_camera.clearFlags = bgCamera.clearFlags;
		m_camera.backgroundColor = bgCamera.backgroundColor;

		m_camera.rect = new Rect(Vector3.zero, new Vector2(m_texture.width, m_texture.height));

		m_camera.cullingMask = tmpMask;	//CopyFromでnグリッドが描画されなくなる不具合解消

		// With the default preset, the orbit is copied from the viewport; otherwise the named
		// camera preset is looked up, and a missing name leaves the orbit unchanged.
		if (RenderPref.Instance.Eyesight_Camera_PresetName == RenderPref.Eyesight_DefaultPresetName) {
			//デフォルトの場合はViewportの値をそのまま設定
			m_orbitControl.apply (ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl);

			//OrthographicSizeを設定(直接Layoutから指定できない問題対応)
			if(bgCamera.orthographic){
				UpdateOrthographicSize ();
			}
		}else{
			RenderCameraConfig rendererConfig_Camera = null;
			if (RenderManager.Instance.m_RendererConfigDic_Camera.TryGetValue (RenderPref.Instance.Eyesight_Camera_PresetName, out rendererConfig_Camera)) {
				// Preset rotations are stored in degrees and orbit angles in radians: rotationX
				// sets fai and rotationY sets theta.
				m_orbitControl.fai = rendererConfig_Camera.rotationX * Mathf.Deg2Rad;
				m_orbitControl.theta = rendererConfig_Camera.rotationY * Mathf.Deg2Rad;
				m_orbitControl.ZoomScale = rendererConfig_Camera.zoomScale;

				m_camera.fieldOfView = rendererConfig_Camera.fieldOfView;
				// Mode 0 (auto) keeps the projection copied from the viewport camera; 2 is orthographic.
				if(rendererConfig_Camera.cameraMode != 0){
					m_camera.orthographic = rendererConfig_Camera.cameraMode == 2;
				}

				UpdateOrthographicSize();

				//Panが大きいとSlider用の値域を超えて正常設定が出来ないので、一度静的メソッドで実行して値を受け取って再設定する
				Quaternion q1 = Quaternion.Euler (-m_orbitControl.fai * Mathf.Rad2Deg, 0.0f, 0.0f);
				Quaternion q2 = Quaternion.Euler (0.0f, m_orbitControl.theta * Mathf.Rad2Deg, 0.0f) * q1;
				m_orbitControl.TargetPos = RenderImage_Contents_Eyesight.CalcTargetPosFromPan (rendererConfig_Camera.panX,rendererConfig_Camera.panY, q2 * Vector3.right, q2 * new Vector3(0,-1,0));

				m_orbitControl.IsNeedToSetTransform = true;	//StartのApply→OnChangeで更新が呼ばれないので強制更新
			}
		}

		m_orbitControl.onChangeZoom += delegate() {
			// The orthographic size is derived from the zoom distance, so it must be refreshed
			// before the preview is rendered.
			UpdateOrthographicSize();

			//プレビュータイミング対応
			UpdateRenderTexture();
			if(onChangePreview!=null){
				onChangePreview();
			}

		};

		m_orbitControl.onChangePosition += delegate() {

			//プレビュータイミング対応
			UpdateRenderTexture();
			if(onChangePreview!=null){
				onChangePreview();
			}

		};

		m_orbitControl.onSetTransform += delegate() {

			//プレビュータイミング対応
			UpdateRenderTexture();
			if(onChangePreview!=null){
				onChangePreview();
			}
		};

		// Any mouse rotation marks the camera preset as Custom.
		m_orbitControl.onChangeRotationByMouse += SetCameraRotationWithCurrentCamera;

		//デフォルトの場合はViewportの値をそのまま設定
		if (RenderPref.Instance.Eyesight_Camera_PresetName == RenderPref.Eyesight_DefaultPresetName) {
			SetCameraRotationWithCurrentCamera();
		}

		EventDelegate.Add (m_alignToCenter.onClick, delegate {
			// Centres the orbit on the visible model bounds and stores that point as the animation
			// rotation axis, with the axis enabled.
			m_orbitControl.TargetPos = LoadedFileService.Instance.LoadedFile.ActiveModel.GetBoundsOfVisibleOnly().center;
			RenderPrefAnim.Instance.Anim_IsUseRotationAxis = true;
			RenderPrefAnim.Instance.Anim_RotationAxis = m_orbitControl.TargetPos;
		});

		// A forced size update creates the render texture and draws the first preview frame.
		if (RenderPref.Instance.IsCustomSize) {
			OnChangeImageSize (RenderPref.Instance.CustomWidth, RenderPref.Instance.CustomHeight, true);
		} else {
			OnChangeImageSize (RenderPref.Instance.ImageWidth, RenderPref.Instance.ImageHeight, true);
		}
	}

	void UpdateOrthographicSize(){
		if (m_camera.orthographic) {
			//直接orthographicを指定してもLayoutが崩れるので式で補正
			//高さ200の四角への投影と同じ値に算出
			m_camera.orthographicSize = m_orbitControl.ZoomDistance * 0.1444f;
		}

	}

	void OnDestroy(){
		if (m_renderTexture != null) {
			// Releases the GPU memory held by the render texture.
			m_renderTexture.Release ();
		}

		UnityEngine.Object.Destroy(m_axisGO);
		UnityEngine.Object.Destroy(m_axisBottomPlateGO);
		UnityEngine.Object.Destroy(m_groundGO);

		DrawableElement.IsPreviewMode = false;

		if (RenderPref.Instance.Eyesight_Camera_PresetName == RenderPref.Eyesight_DefaultPresetName) {
			Viewport currViewport = ViewportsManager.Instance.CurrentViewport;

			ViewportCameraRig rig = currViewport.ViewportCameraRig;

			// With the default preset, camera changes made in the preview are carried back to the
			// viewport.
			rig.OrbitControl.apply (m_orbitControl);

			//OrthographicSizeを設定(直接Layoutから指定できない問題対応)
			if(m_camera.orthographic){
				// This uses the same 0.1444 factor as UpdateOrthographicSize, so the two must
				// change together.
				rig.BackgroundCamera.orthographicSize = m_orbitControl.ZoomDistance * 0.1444f;
				//メインカメラの切り替え発動

				currViewport.UpdateViewportCamera();
			}
		}
	}

	public void SetCameraRotationWithCurrentCamera(){
		// This always sets Custom; Start also calls it when the default preset is active.
		RenderPref.Instance.Eyesight_CameraPreset = RenderPref.CameraPresetT.Custom;
	}

	public void UpdateRenderTexture(){
		
		//render the image
		m_camera.enabled = true;
		
		// Created on first use or after OnChangeImageSize has released it, so it always matches
		// the current UITexture size.
		if (m_renderTexture == null)
		{
			m_renderTexture = RenderTextureGenerator.generateRenderTexture(m_texture.width, m_texture.height, 8, 24, FilterMode.Trilinear);
			m_camera.targetTexture = m_renderTexture;
			
			m_camera.rect = new Rect(Vector3.zero, new Vector2(m_texture.width, m_texture.height));	//Viewport
		}

		//軸更新
		UpdateAnimAxis();

		//床位置更新
		UpdateGround();

		//カメラ更新
		UpdateCameraClipRange();

		//プレビュー画像更新
		m_camera.Render();
		// ReadPixels reads from RenderTexture.active, so the active target is swapped to the
		// preview texture and restored afterwards.
		var oldRenderTexture = RenderTexture.active;
		RenderTexture.active = m_renderTexture;
		
		Texture2D tempTexture = m_texture.mainTexture as Texture2D;
		// A new Texture2D is made if mainTexture is missing or is not a Texture2D.
		if (tempTexture == null)
		{
			tempTexture = new Texture2D(m_texture.width, m_texture.height);
			m_texture.mainTexture = tempTexture;
		}
		
		tempTexture.ReadPixels(new Rect(0, 0, m_texture.width, m_texture.height), 0, 0);
		// Apply uploads the pixels read into the CPU copy to the GPU so that the UITexture shows
		// them.
		tempTexture.Apply();
		
		RenderTexture.active = oldRenderTexture;

		m_camera.enabled = false;
	}

	public void OnChangeImageSize(float width, float height, bool forceUpdate = false){
		if (m_texture == null || m_widget == null) {
			return;
		}

		float aspect = width / height;

		if (forceUpdate == false && m_imageAspect == aspect) {
			return;
		}
		m_imageAspect = aspect;

		// The texture is fitted into the widget with even dimensions. For example, a 800x600
		// widget with a 1920x1080 image gives 800x450; a 1080x1920 image gives
		// (int)(600*1080/1920)=337, rounded down to 336, by 600. A square image uses the widget
		// width for both sides.
		if (aspect == 1.0f) {
			m_texture.width = m_texture.height = (m_widget.width/2)*2;
		} else if (aspect > 1.0f) {
			m_texture.width = m_widget.width;
			m_texture.height = ((int)(m_widget.width * height / width)/2)*2;

		} else {
			m_texture.width = ((int)(m_widget.height * width / height)/2)*2;
			m_texture.height = m_widget.height;
		}

		//背景画像も更新
		m_background.width = m_texture.width;
		m_background.height = m_texture.height;

		// The render texture is released so that the next UpdateRenderTexture recreates it at the
		// new size.
		if(m_renderTexture != null){
			m_renderTexture.Release();
			m_renderTexture = null;
		}

		Texture2D tempTexture = m_texture.mainTexture as Texture2D;
		// A fresh Texture2D at the new size replaces the old main texture; the value read on the
		// line above is overwritten.
		tempTexture = new Texture2D(m_texture.width, m_texture.height);
		m_texture.mainTexture = tempTexture;

		UpdateRenderTexture ();

	}

	public void OnChangeBackgroundColor(Color color){
		// Any non-zero alpha counts as opaque. POVRay puts the colour on the ground material and
		// uses a white camera background. Zero alpha clears the background and shows the
		// transparency sprite.
		if (color.a > 0f) {
			
			if (RenderPref.Instance.RendererType == RenderPref.RendererT.POVRay) {
				if (m_groundGO != null) {
					m_groundGO.GetComponent<MeshRenderer> ().material.color = color;
				}
				m_camera.backgroundColor = Color.white;
			}
			else {
				m_camera.backgroundColor = color;
			}

			m_transparent.gameObject.SetActive (false);
		} else {
			m_camera.backgroundColor = Color.clear;
			m_transparent.gameObject.SetActive (true);
		}
	}

	public void ShowLightPositionGuide(PovrayPref.LightPositionT lightPosType){
		m_lightPositionGuide.gameObject.SetActive (true);

		// Margins are in the guide sprite's local units; marginSpaceX (25) insets the back and
		// side positions horizontally.
		float marginLeft = 30;
		float marginRight = 55;
		float marginTop = 30;
		float marginBtm = 10;

		float marginSpaceX = marginRight - marginLeft;

		Vector2 bgSize = m_lightPositionGuide.GetComponent<UISprite>().localSize;

		float innerSpaceWidth = bgSize.x - (marginLeft * 2);
		float innerSpaceHeight = bgSize.y - (marginTop + marginBtm);

		// The sprite's origin is its centre, so this is the bottom-left corner inset by the
		// margins. For example, a 200x150 sprite gives (-70,-45), an inner width of 140 and an
		// inner height of 110.
		Vector3 leftFrontPos = new Vector3(-bgSize.x/2 + marginLeft, -bgSize.y/2 + marginTop,0);

		switch (lightPosType) {
		case PovrayPref.LightPositionT.LeftFrontWithSub:
			m_mainLight.localPosition	= leftFrontPos;
			// The sub-light goes to the opposite side, 6 units lower; with a 200x150 sprite it
			// sits at (70,-51).
			m_subLight.localPosition 	= leftFrontPos + new Vector3(innerSpaceWidth,-6,0);

			m_subLight.gameObject.SetActive (true);
			break;

		case PovrayPref.LightPositionT.LeftFront:
			m_mainLight.localPosition	= leftFrontPos;

			m_subLight.gameObject.SetActive (false);
			break;

		case PovrayPref.LightPositionT.LeftBack:
			m_mainLight.localPosition	= leftFrontPos + new Vector3(marginSpaceX, innerSpaceHeight,0);

			m_subLight.gameObject.SetActive (false);
			break;

		case PovrayPref.LightPositionT.Left:
			m_mainLight.localPosition	= leftFrontPos + new Vector3(marginSpaceX/2, innerSpaceHeight/2,0);

			m_subLight.gameObject.SetActive (false);
			break;


		case PovrayPref.LightPositionT.RightFrontWithSub:
			m_mainLight.localPosition	= leftFrontPos + new Vector3(innerSpaceWidth, 0,0);
			m_subLight.localPosition 	= leftFrontPos + new Vector3(0,-6,0);

			m_subLight.gameObject.SetActive (true);
			break;

		case PovrayPref.LightPositionT.RightFront:
			m_mainLight.localPosition	= leftFrontPos + new Vector3(innerSpaceWidth, 0,0);

			m_subLight.gameObject.SetActive (false);
			break;

		case PovrayPref.LightPositionT.RightBack:
			// With a 200x150 sprite, RightBack lands at (-70+140-25, -45+110) = (45,65).
			m_mainLight.localPosition	= leftFrontPos + new Vector3(innerSpaceWidth - marginSpaceX, innerSpaceHeight,0);

			m_subLight.gameObject.SetActive (false);
			break;

		case PovrayPref.LightPositionT.Right:
			m_mainLight.localPosition	= leftFrontPos + new Vector3(innerSpaceWidth - marginSpaceX/2, innerSpaceHeight/2,0);

			m_subLight.gameObject.SetActive (false);
			break;


		case PovrayPref.LightPositionT.Front:
			m_mainLight.localPosition	= leftFrontPos + new Vector3(innerSpaceWidth/2, 0,0);

			m_subLight.gameObject.SetActive (false);
			break;

		case PovrayPref.LightPositionT.Back:
			m_mainLight.localPosition	= leftFrontPos + new Vector3(innerSpaceWidth/2, innerSpaceHeight,0);

			m_subLight.gameObject.SetActive (false);
			break;
		}
	}

	public void HideLightPositionGuide (){
		m_lightPositionGuide.gameObject.SetActive (false);
	}

	void UpdateAnimAxis()	{
		if (m_axisGO == null)		{
			return;
		}

		// The axis and plate show only when an animation is rendered with rotation display on;
		// otherwise both are hidden.
		if (RenderPref.Instance.IsAnim && RenderPrefAnim.Instance.Anim_IsShowRotation)		{
			Bounds boundsOfVisibleOnlyLDrawObject = LoadedFileService.Instance.LoadedFile.ActiveModel.Bounds;

			// The axis height has a floor of 40 before the 1.5 factor: a model 20 tall gives 60,
			// and one 100 tall gives 150.
			float fHeight = Mathf.Max( boundsOfVisibleOnlyLDrawObject.size.y, 40) * 1.5f;

			float fAxisSize = 0.5f;	//カメラズーム数値150のときは0.5
			// The thickness grows with zoom distance: 300 gives 0.5 and 600 gives 1.0.
			float fHeightScale = fAxisSize * (m_orbitControl.ZoomDistance / 300);

			//scale
			m_axisGO.transform.localScale = new Vector3 (fHeightScale, fAxisSize * fHeight, fHeightScale);
			//position
			m_axisGO.transform.position = new Vector3(m_orbitControl.TargetPos.x, boundsOfVisibleOnlyLDrawObject.max.y - fHeight/2 ,  m_orbitControl.TargetPos.z);

			//底板
			float fBottomLength = boundsOfVisibleOnlyLDrawObject.size.magnitude;
			// The plate's width is the bounds diagonal times 0.5/6, and its thickness is a quarter
			// of the axis thickness.
			m_axisBottomPlateGO.transform.localScale = new Vector3 (fAxisSize * fBottomLength/6 , fHeightScale/4 ,fAxisSize * fBottomLength/6 );
			m_axisBottomPlateGO.transform.position = new Vector3( m_orbitControl.TargetPos.x, boundsOfVisibleOnlyLDrawObject.max.y,  m_orbitControl.TargetPos.z);

			m_axisGO.SetActive (true);
			m_axisBottomPlateGO.SetActive (true);
		} else {
			m_axisGO.SetActive (false);
			m_axisBottomPlateGO.SetActive (false);
		}
	}

	void UpdateGround()	{
		if(m_groundGO == null){
			return;
		}

		Bounds boundsOfVisibleOnlyLDrawObject = LoadedFileService.Instance.LoadedFile.ActiveModel.Bounds;

		//モデル地面がEyesightの見下ろし時付近にあるとか不自然なので地面は非表示
		if (boundsOfVisibleOnlyLDrawObject.max.y < m_camera.transform.position.y) {
			m_groundGO.SetActive(false);
			return;
		}

		//モデルのBoundsの最大height位置
		bool isVisibleGround = false;
		switch (RenderPref.Instance.RendererType) {
		case RenderPref.RendererT.POVRay:
			if(Preferences.Instance.PovrayPref.IsFloorTrans == false){
				isVisibleGround = true;
			}
			break;
		case RenderPref.RendererT.Eyesight:
			//Eyesightは地面を表示しない
			break;
		case RenderPref.RendererT.EyesightAnim:
			//Eyesightアニメは地面を表示しない
			break;
		}

		// The ground is placed at the bounds' max corner; only POVRay with an opaque floor makes
		// it visible.
		m_groundGO.transform.position = boundsOfVisibleOnlyLDrawObject.max;
		m_groundGO.SetActive(isVisibleGround);
	}

	void UpdateCameraClipRange(){
		if (RenderPref.Instance.RendererType == RenderPref.RendererT.POVRay) {
			
			//FarClipを最大値に
			m_camera.farClipPlane = 100000;

		} else {
			//モデルが見切れない最小値
			Bounds boundsOfVisibleOnlyLDrawObject = LoadedFileService.Instance.LoadedFile.ActiveModel.Bounds;

			float twiceModelBoundsRadius = boundsOfVisibleOnlyLDrawObject.size.magnitude;

			float modelCenterToCamDist = Vector3.Distance (boundsOfVisibleOnlyLDrawObject.center, m_camera.transform.position);

			// The far plane is four times the bounds diagonal plus the camera distance; for
			// example, a diagonal of 200 at a distance of 500 gives 2800.
			m_camera.farClipPlane = (twiceModelBoundsRadius + modelCenterToCamDist) * 4;
		}

	}

	/// <summary>
	/// Copies the current preview pixels, scales them to fit within maxWidth x maxHeight while
	/// keeping the aspect, writes a PNG next to the queue item's LDraw file, and caches the texture
	/// on success.
	/// </summary>
	public void CreateQueueItemTexture(RenderQueueItem queueItem, int maxWidth, int maxHeight){
		Texture previewTexture = m_texture.mainTexture;

		Texture2D m_tex = new Texture2D(previewTexture.width, previewTexture.height);
		m_tex.SetPixels(((Texture2D)previewTexture).GetPixels());
		
		//resize the texture
		float maxSizeWidth = maxWidth;	//EyesightとPOVRay32bit制限で4096にUIを揃える
		float maxSizeHeight = maxHeight;
		
		float widthDif = m_texture.mainTexture.width / maxSizeWidth;
		float heightDif = m_texture.mainTexture.height / maxSizeHeight;
		string dirPath;
		// The side with the larger overflow ratio is pinned to its maximum. For example, an
		// 800x450 preview into 256x256 gives ratios of 3.125 and 1.76, so the result is 256x144.
		if (widthDif > heightDif)
		{
			int sizeX = (int)maxSizeWidth;
			// Mathf.Max keeps the scaled side at least 1 pixel for very wide or tall previews.
			int sizeY = ((int)Mathf.Max(m_tex.height * ((float)sizeX/(float)m_tex.width), 1));
			TextureScale.Bilinear(m_tex, sizeX, sizeY);
		}
		else
		{
			int sizeY = (int)maxSizeHeight;
			int sizeX = ((int)Mathf.Max(m_tex.width * ((float)sizeY/(float)m_tex.height), 1));
			TextureScale.Bilinear(m_tex, sizeX, sizeY);
		}
		
		//resized texture
		m_tex.Apply();
		
		//save
		dirPath = Path.ChangeExtension(queueItem.LDrawFilePath, ".png");

		try{
			byte[] bytes = m_tex.EncodeToPNG();
			Stream output = File.OpenWrite (dirPath);
			output.Write (bytes, 0, bytes.Length);
			output.Close();
			
			queueItem.CachedTexture = m_tex;
		}
		catch(System.Exception e){
			// An encode or file error is logged and CachedTexture is left unchanged.
			Debug.LogException(e);
		}


	}
}
