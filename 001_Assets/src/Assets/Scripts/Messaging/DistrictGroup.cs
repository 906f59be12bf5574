/*
 * Finds the District set by the nearest DistrictGroup above a transform in the hierarchy.
 */
using UnityEngine;

namespace Assets.Scripts.Messaging
{
    class DistrictGroup : MonoBehaviour
    {
        public District m_District;
        public static District SearchParentsForDistrict(Transform t)
        {
            while(t != null) {
                // The step to the parent comes before the lookup, so the starting transform's own
                // DistrictGroup is skipped; passing the root without a match gives District.NONE.
                t = t.parent;
                if (t != null) {
                    var x = t.GetComponent<DistrictGroup>();
                    if(x != null) {
                        return x.m_District;
                    }
                }
            }
            return District.NONE;
        }    
    }
}
