using UnityEngine;

//this is a class for storing specfic decal properties, and you may chose which one you want to use by specifying wich material is active in the inspector
public class FX_VolumeDecalPropertiesSimple : MonoBehaviour {
		/// <summary>
		/// Same settings as FX_VolumeDecalProperties, but with a single material and one projection
		/// depth and offset.
		/// </summary>
		private Transform decal;

		public Material decalMaterial;

		[Range(0.0f, 10.0f)]
		public float decalProjectionDepthRatio = 1.0f; 	//default the decals projection depth to 1-times
		
		[Range(0.0f, 100.0f)]
		public float decalProjectionOffsetPercentage = 50.0f; // default the decal centre point to be in the centre
		
		 	
		
		public int texturePageTilesU = 1; 	//how many tiles the texture page has on the U
		public int texturePageTilesV = 1;  	//how many tiles the texture page has on the V
		
		/// <summary>
		/// Inclusive range of tile indices on the texture page; it is valid only when it lies below
		/// texturePageTilesU * texturePageTilesV.
		/// </summary>
		public int texturePageRangeStart = 1;
		public int texturePageRangeEnd 	 = 1;
		
		public bool randomRotation = true;
		
		public float lifetime = Mathf.Infinity;
		
		public bool randomScale = true;
	
		[Range(0.0f, 1.0f)]
		public float randomScalePecentage = 0.3f;

}
