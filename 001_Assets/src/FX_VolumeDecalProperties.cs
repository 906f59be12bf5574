using UnityEngine;

//this is a class for storing specfic decal properties, and you may chose which one you want to use by specifying wich material is active in the inspector
public class FX_VolumeDecalProperties : MonoBehaviour {
		/// <summary>
		/// Holds one dynamic and one static set of decal settings; which set is used depends on
		/// which material is made active in the inspector.
		/// </summary>
		public Material dynamicMaterial;
		public Material staticMaterial;

		[Range(0.0f, 10.0f)]
		public float dynamicProjectionDepthRatio = 1.0f; 	//default the decals projection depth to 1-times
		
		[Range(0.0f, 100.0f)]
		public float dynamicProjectionOffsetPercentage = 50.0f; // default the decal centre point to be in the centre
			

		[Range(0.0f, 10.0f)]
		public float staticProjectionDepthRatio = 1.0f; 	
		
		[Range(0.0f, 100.0f)]
		public float staticsProjectionOffsetPercentage = 50.0f; 
	
		
		public int texturePageTilesU = 1; 	//how many tiles the texture page has on the U
		public int texturePageTilesV = 1;  	//how many tiles the texture page has on the V
		
		/// <summary>
		/// Inclusive start and end of the tile indices to pick from on the texture page; both
		/// default to 1.
		/// </summary>
		public int texturePageRangeStart = 1;
		public int texturePageRangeEnd 	 = 1;
		
		public bool randomRotation = true;
		
		public float lifetime = Mathf.Infinity;
		
		public bool randomScale = true;
	
		/// <summary>
		/// Fraction of random scale variation, in the range 0 to 1, applied when randomScale is
		/// set.
		/// </summary>
		[Range(0.0f, 1.0f)]
		public float randomScalePecentage = 0.3f;
	
}
