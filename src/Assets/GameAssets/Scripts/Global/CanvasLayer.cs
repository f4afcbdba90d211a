/*
 * Sizes three RectTransforms to fit the screen's aspect ratio once, in Start. matchHeight keeps
 * the reference height and takes its width from the screen aspect, while matchWidth uses the
 * canvas size at scale 1. adaptive copies whichever of the two fits, depending on whether the
 * screen is taller than the reference.
 */
using UnityEngine;
using UnityEngine.UI;


public class CanvasLayer : MonoBehaviour 
{
	private static bool isInitialized = false;
	
	private Vector2 resolution;
	private Vector2 matchHeightSize;
	private Vector3 matchHeightScale;
	private Vector2 matchWidthSize;
	private Vector3 matchWidthScale;

	public CanvasScaler scaler;

	public RectTransform matchHeight;
	public RectTransform matchWidth;
	public RectTransform adaptive;
	
	private RectTransform canvasRect;

	private void Awake()
	{
		if(scaler == null)
		{
			scaler = GetComponentInParent<CanvasScaler>();			
		}
		
		canvasRect = scaler.transform as RectTransform;

		if (Utils.IsWebGL() && this.gameObject.name.Equals("WorldCanvas"))
        {
			// This is set in Awake so that Adaptive, called in Start, uses the WebGL reference.
			scaler.referenceResolution = new Vector2(760, 960);
        }
	}

	private void Start()
	{
		Adaptive();
	}

	private void Adaptive()
	{
		Vector2 res = GetResolution();

		// Example with a 640x960 reference on a 1080x1920 screen: the size is (540,960) and the
		// scale is (1920/960)/(1080/640) = 2/1.6875, about 1.185.
		Vector2 referenceSize = new Vector2(scaler.referenceResolution.y * res.x / res.y, scaler.referenceResolution.y);
		Vector3 referenceScale = Vector3.one * (res.y / scaler.referenceResolution.y) / (res.x / scaler.referenceResolution.x);
		Vector2 canvasSize = canvasRect.sizeDelta;
		Vector3 canvasScale = Vector3.one;
		
		matchHeight.sizeDelta = referenceSize;
		matchHeight.localScale = referenceScale;
		matchWidth.sizeDelta = canvasSize;
		matchWidth.localScale = canvasScale;
		
		// A 1080x1920 screen (1.78) is taller than 960/640 (1.5), so adaptive takes the canvas
		// size; a 1536x2048 screen (1.33) takes the reference size.
		if(res.y / res.x <= scaler.referenceResolution.y / scaler.referenceResolution.x)
		{
			adaptive.sizeDelta = referenceSize;
			adaptive.localScale = referenceScale;
		}
		else
		{
			adaptive.sizeDelta = canvasSize;
			adaptive.localScale = canvasScale;
		}
	}

	private static Vector2 GetResolution()
	{
		Vector2 res = new Vector2(Screen.width, Screen.height);
		return res;
	}
}
