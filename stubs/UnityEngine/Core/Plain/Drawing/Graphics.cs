// Part of the engine stand-in: the drawing calls and settings (Graphics, GL, Gizmos, RenderSettings, QualitySettings):
// plain, nothing is drawn; the settings are kept.
namespace UnityEngine
{
	public static class Graphics
	{
		/// <summary>
		/// Empty: Unity copies the source into dest, through the material's pass if one is given;
		/// here dest stays as it was.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) { }
	}

	public static class GL
	{
		public const int QUADS = 7;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
		public static void MultiTexCoord2(int unit, float x, float y) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
		public static Material skybox { get; set; }
	}

	public static class QualitySettings
	{
		// The engine's default levels; a desktop player starts at the highest.
		public static string[] names => new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int ms_level = names.Length - 1;
		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel() => ms_level;
		public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => ms_level = Mathf.Clamp(index, 0, names.Length - 1);
	}
}
