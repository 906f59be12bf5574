using UnityEngine;

public class FX_VolumeDecalProjector : MonoBehaviour {
	
		public Material decalMaterial;
		public bool buildDecalOnEnable = false; //rebuild the decal projection each time this gets enabled instead of once on start
		
		public int tileIndex = 0;           //specifies which tile from the texturepage to use   ..  valid values are : 0 ... (texturePageTilesU * texturePageTilesV)-1
	
	
		//make use of these in your own implementations
		[HideInInspector]
		public MeshFilter decalMeshFilter;
		[HideInInspector]
		public Mesh decalMesh;
		[HideInInspector]
		public MeshRenderer decalMeshRenderer;
		[HideInInspector]
		public GameObject decal;
	
		[Range(0.0f, 10.0f)]
		public float decalProjectionDepthRatio = 1.0f; 	//default the decals projection depth to 1-times
		
	
		[Range(0.0f, 100.0f)]
		public float decalProjectionOffsetPercentage = 50.0f; // default the decal centre point to be in the centre
	
		[Range(0.01f, 0.99f)]
		public float XYRatio = 1.0f;

		public int texturePageTilesU = 1;   //how many tiles the texture page has on the U
		public int texturePageTilesV = 1;  	//how many tiles the texture page has on the V

		public float lifetime = Mathf.Infinity;
	

	void Start(){ 
			if (!buildDecalOnEnable)
				BuildDecal();	//build the decal once on start
			
		}
		
		void OnEnable(){
				
					if (buildDecalOnEnable)
						BuildDecal();	//rebuild the decal whenever this gets enabled
		}
		

	
		/// <summary>
		/// Forces the transform to a uniform scale equal to its largest axis, so the generated
		/// volume stays a cube; for example a scale of (2, 1, 3) becomes (3, 3, 3).
		/// </summary>
		public void BuildDecal () {
				decal = this.gameObject;

				//clamp scale
				Vector3 scale = decal.transform.localScale;
				float refScale = Mathf.Max(scale.x, scale.y);
				refScale = Mathf.Max(refScale, scale.z);
				
				decal.transform.localScale = new Vector3(refScale,refScale,refScale);

				if (decal.GetComponent<MeshFilter>() == null)
					decalMeshFilter = decal.AddComponent<MeshFilter>();
				else
					decalMeshFilter = decal.GetComponent<MeshFilter>();
				
				if (decalMeshFilter != null) {
					
							// tileIndex is passed twice, so the mesh always uses one tile rather
							// than a range; it should stay within 0 to (texturePageTilesU *
							// texturePageTilesV) - 1.
							decalMesh = FX_VolumeDecal.CreateDecalMesh(decalProjectionDepthRatio, 
						                                     decalProjectionOffsetPercentage,
						                                     XYRatio,
						                                     texturePageTilesU,
						                                     texturePageTilesV,
						                                     tileIndex,
						                                     tileIndex,
															 lifetime
							                                     );
							// Assigning through .mesh replaces the filter's mesh on every rebuild,
							// so each enable with buildDecalOnEnable set produces a new mesh.
							decalMeshFilter.mesh = decalMesh;
				
				
				}
			
				
				// Reuses an existing renderer so that rebuilding never stacks a second one on the
				// same object.
				if (decal.GetComponent<MeshRenderer>() == null)
					decalMeshRenderer = decal.AddComponent<MeshRenderer>();
				else
					decalMeshRenderer = decal.GetComponent<MeshRenderer>();
				
					// The decal is an overlay volume, so shadows and light probes are switched off
					// on its renderer.
					decalMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					decalMeshRenderer.receiveShadows = false;
					decalMeshRenderer.useLightProbes = false;
				
				// Without a material the mesh is still built, but the renderer keeps whatever
				// material it had before.
				if (decalMaterial != null && decalMeshRenderer != null)
					decalMeshRenderer.material = decalMaterial;
				else
					Debug.LogError("putz! your missing a material!");
		}

	

}
