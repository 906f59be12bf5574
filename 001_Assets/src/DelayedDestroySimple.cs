/*
 * Each time the object is enabled, one call is scheduled by name that, after m_TimeTillDeath
 * seconds of scaled time, despawns the object through TrashMan or destroys it through Manager.
 */
using UnityEngine;


public class DelayedDestroySimple : MonoBehaviour {
    public float m_TimeTillDeath = 2;
    public bool m_UseTrashman = true;
    void OnEnable(){
        Invoke("DelayDestroy", m_TimeTillDeath);
    }

    void DelayDestroy(){
        if (m_UseTrashman) {
            TrashMan.despawn(gameObject);
        } else {
            Manager.Destroy(gameObject);
        }
    }
}
