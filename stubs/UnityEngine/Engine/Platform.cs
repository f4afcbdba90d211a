// Stands in for Unity's Screen, SystemInfo and Handheld: a fixed portrait Android phone; vibration does nothing.
namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum NPOTSupport { None, Restricted, Full }

	public static class Screen
	{
		public static int width, height;
		static Screen() { Defaults(); EngineHost.Resetting += Defaults; }
		static void Defaults() { width = 720; height = 1280; }
		/// <summary>
		/// The new size applies immediately and fullscreen is ignored; Unity switches resolution
		/// after the current frame.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public static class SystemInfo
	{
		public static string deviceModel, deviceName, deviceUniqueIdentifier, operatingSystem, processorType, graphicsDeviceName, graphicsDeviceVendor, graphicsDeviceVersion;
		public static DeviceType deviceType;
		public static NPOTSupport npotSupport;
		public static int systemMemorySize, graphicsMemorySize, processorCount, graphicsDeviceID, graphicsDeviceVendorID, graphicsShaderLevel, maxTextureSize, supportedRenderTargetCount, supportsStencil;
		public static bool supports3DTextures, supportsAccelerometer, supportsComputeShaders, supportsGyroscope, supportsImageEffects,
			supportsInstancing, supportsLocationService, supportsRenderTextures, supportsRenderToCubemap, supportsShadows, supportsSparseTextures;
		static SystemInfo() { Defaults(); EngineHost.Resetting += Defaults; }
		static void Defaults()
		{
			deviceModel = "Android Phone"; deviceName = "<unknown>"; deviceUniqueIdentifier = "0123456789abcdef0123456789abcdef";
			operatingSystem = "Android OS 7.0 / API-24"; processorType = "ARMv7 VFPv3 NEON";
			graphicsDeviceName = "Adreno (TM) 506"; graphicsDeviceVendor = "Qualcomm"; graphicsDeviceVersion = "OpenGL ES 3.0";
			deviceType = DeviceType.Handheld; npotSupport = NPOTSupport.Full;
			systemMemorySize = 2048; graphicsMemorySize = 512; processorCount = 4; graphicsDeviceID = graphicsDeviceVendorID = 0;
			graphicsShaderLevel = 30; maxTextureSize = 4096; supportedRenderTargetCount = 1; supportsStencil = 1;
			supports3DTextures = supportsAccelerometer = supportsGyroscope = supportsImageEffects = supportsLocationService = true;
			supportsRenderTextures = supportsRenderToCubemap = supportsShadows = true;
			supportsComputeShaders = supportsInstancing = supportsSparseTextures = false;
		}
	}

	public static class Handheld
	{
		public static void Vibrate() { }
	}
}
