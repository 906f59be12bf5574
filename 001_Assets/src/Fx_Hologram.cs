/*
 * Turns a source mesh and material into a hologram. Initialization clones baseMesh and
 * baseMaterial onto this object, recenters the clone and merges the normals of nearby vertices.
 * The per-frame code then feeds the shader the source position, tint, and noise-driven flicker and
 * scale, and optionally drives a point Light. The clones live in hidden serialized fields, so
 * Start rebuilds them only when either one is missing. The mesh bounds are widened each time to
 * include the source point.
 */
using UnityEngine;

[ExecuteInEditMode]

public class Fx_Hologram : MonoBehaviour
{
	public bool createLight;
	public LightShadows castShadows;
	private Light holoLight;
	public Transform hologramSource;
	public Color HoloColor = Color.white;
	public float lightRadius = 3.0f;
	public float lightIntesnsity = 0.5f;
	
	[HideInInspector]
	public Bounds cloneBoundsAtInitilisation;
	public bool animate;
	
	public float animationSpeed = 5.0f;
	
	[Range(0.0f, 1.0f)]
	public float animateLightStrength = 0.8f;
	[Range(0.0f, 1.0f)]
	public float animateScaleStrength = 0.05f;
	
	public Vector3 animateScaleRatios = Vector4.zero;
	public Vector3 rotationDir = Vector3.zero;
	
	/// <summary>
	/// Inspector toggle: Update rebuilds the clones once and then clears it.
	/// </summary>
	public bool initializeAndClone;
	
	[Range(0.01f, 1.0f)]
	public float combineNormalsThreshold = 0.01f;
	
	public Mesh baseMesh;
	public Material baseMaterial;
	[HideInInspector]
	public Mesh cloneMesh;
	[HideInInspector]
	public Material cloneMaterial;

	void Start()
	{
		if ((cloneMesh == null) || (cloneMaterial == null))
		{
			InitilizeHologram();
		}

		HoloUpdate();
		HoloAnimate();

		// When hologramSource is null, this object's own position is used as the source.
		cloneMesh.bounds = AjustBounds(cloneBoundsAtInitilisation, hologramSource ? hologramSource.position : transform.position);
	}

	void Update()
	{
		if (initializeAndClone)
		{
			InitilizeHologram();
			initializeAndClone = false;
		}

		// In the editor while not playing, settings are pushed every frame, and an existing Light
		// is removed once createLight is turned off.
		if (Application.isEditor && !Application.isPlaying)
		{
			HoloUpdate();

			if (!createLight && (gameObject.GetComponent<Light>() != null))
			{
				DestroyImmediate(gameObject.GetComponent<Light>());
			}
		}

		if (animate)
		{
			HoloAnimate();
			cloneMesh.bounds = AjustBounds(cloneBoundsAtInitilisation, hologramSource ? hologramSource.position : transform.position);
		}
	}

	private void HoloUpdate()
	{
		if (gameObject.GetComponent<Renderer>() != null)
		{
			if (createLight)
			{
				// The first call with createLight only finds or adds the Light and sets its type
				// and shadows; color, range and intensity are applied from the next call on.
				if (holoLight == null)
				{
					if (gameObject.GetComponent<Light>() != null)
						holoLight = gameObject.GetComponent<Light>();
					else
						holoLight = gameObject.AddComponent<Light>();

					holoLight.GetComponent<Light>().type = LightType.Point;
					holoLight.GetComponent<Light>().shadows = castShadows;
				}
				else
				{
					holoLight.GetComponent<Light>().color = HoloColor;
					holoLight.GetComponent<Light>().range = lightRadius;
					holoLight.GetComponent<Light>().intensity = lightIntesnsity;

					if (holoLight.GetComponent<Light>().shadows != castShadows)
						holoLight.GetComponent<Light>().shadows = castShadows;
				}

			}
			if (hologramSource)
			{
				// w is 1 so the value is a point, not a direction.
				Vector4 sourcePos = new Vector4(hologramSource.position.x, hologramSource.position.y, hologramSource.position.z, 1);
				cloneMaterial.SetVector("_SourcePos", sourcePos);
				cloneMaterial.SetColor("_IllumTint", HoloColor);
			}
			else
			{
				Vector4 sourcePos = new Vector4(transform.position.x, transform.position.y, transform.position.z, 1);
				cloneMaterial.SetVector("_SourcePos", sourcePos);
				cloneMaterial.SetColor("_IllumTint", HoloColor);
			}

		}
	}

	private void HoloAnimate()
	{
		float t = Time.timeSinceLevelLoad * animationSpeed;
		// Offsetting by position gives holograms at different places different flicker;
		// PerlinNoise returns values of roughly 0 to 1.
		float noise = Mathf.PerlinNoise(t + transform.position.x, t + transform.position.y);

		// Maps the noise to about -1..1 and scales it: noise 0.75 with strength 0.8 gives 0.4.
		float randomAnimate = ((noise * 2) - 1) * animateLightStrength;

		if (holoLight)
		{
			holoLight.GetComponent<Light>().intensity = lightIntesnsity * randomAnimate;
		}

		cloneMaterial.SetFloat("_IllumAnimate", randomAnimate);

		float scaleAnimate = ((noise * 2) - 1) * animateScaleStrength;
		// Multiplies each axis ratio by the shared scale amount, with w 0: ratios (0,1,0) and a
		// scaleAnimate of 0.02 give (0,0.02,0,0).
		cloneMaterial.SetVector("_ScaleAnimate", 
			                        Vector4.Scale(new Vector4(animateScaleRatios.x, animateScaleRatios.y, animateScaleRatios.z, 0), 
			                        new Vector4(scaleAnimate, scaleAnimate, scaleAnimate, scaleAnimate)));


		// rotationDir is degrees per second, applied about the object's local axes.
		transform.rotation = transform.rotation * Quaternion.Euler (rotationDir * Time.deltaTime);
	}

	private Bounds AjustBounds(Bounds bounds, Vector3 pos)
	{
		Bounds b = bounds;
		// Example: bounds centred at the origin with extents 1, and a source at local (0,5,0),
		// grow to a y range of -1..5.
		b.Encapsulate(transform.InverseTransformPoint(pos));
		return b;
	}

	private void rebuildNormals(Mesh mesh, float combineNormalsThreshold)
	{
		// Combining a copy of the mesh into itself, with mergeSubMeshes true and no matrices,
		// collapses its submeshes into one.
		CombineInstance[] combine = new CombineInstance[1];
		combine[0].mesh = Instantiate(mesh);
		mesh.CombineMeshes(combine, true, false);

		Vector3 center = mesh.bounds.center;
		Vector3[] baseVertices = mesh.vertices;
		Vector3[] vertices = mesh.vertices;
		Vector3[] baseNormals = mesh.normals;

		for (int i = 0; i < baseVertices.Length; i++)
		{
			float nr = 0;

			Vector3 normal = Vector3.zero;

			// Every vertex is compared with every vertex, so cost grows with the square of the
			// vertex count; each vertex gets the normalized sum of the normals of all vertices
			// closer than the threshold, itself included, so split vertices at a hard edge share
			// one smoothed normal.
			for (int ii = 0; ii < baseVertices.Length; ii++)
			{
				if (Vector3.Distance(baseVertices[i], baseVertices[ii]) < combineNormalsThreshold)
				{
					normal += baseNormals[ii];
					nr++;
				}

				baseNormals[i] = Vector3.Normalize(normal);
				// Subtracting the bounds centre moves the mesh so that its bounds are centred on
				// the local origin.
				vertices[i] = baseVertices[i] - center;
			}

			mesh.normals = baseNormals;
			mesh.vertices = vertices;
		}

		// Bounds are recomputed after the shift, and InitilizeHologram records them as
		// cloneBoundsAtInitilisation.
		mesh.RecalculateBounds();
		mesh.Optimize();
	}

	private void InitilizeHologram()
	{
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();

		if (meshFilter == null)
			meshFilter = gameObject.AddComponent<MeshFilter>();

		if (baseMesh)
		{
			// Instantiate copies the mesh, so rebuildNormals changes the clone and not the
			// baseMesh asset.
			cloneMesh = Instantiate(baseMesh);
			GetComponent<MeshFilter>().mesh = cloneMesh;
			rebuildNormals(cloneMesh, combineNormalsThreshold);
			cloneBoundsAtInitilisation = cloneMesh.bounds;
		}
		else
		{
			Debug.LogError("Missing base elements");
		}

		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();

		// Shadow settings are applied only to a newly added renderer; an existing one keeps its
		// own.
		if (meshRenderer == null)
		{
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			meshRenderer.receiveShadows = false;
		}

		if (baseMaterial)
		{
			// A copy, so per-instance SetVector and SetFloat calls leave baseMaterial unchanged.
			cloneMaterial = new Material(baseMaterial);
			cloneMaterial.name = "clone Hologram";
			GetComponent<Renderer>().material = cloneMaterial;
			cloneMaterial.SetFloat("_IllumAnimate", 1.0f);
		}
		else
		{
			Debug.LogError("Missing base Material");
		}
	}
}
