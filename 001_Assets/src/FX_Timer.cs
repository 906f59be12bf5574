using UnityEngine;

public class FX_Timer : MonoBehaviour
{

    public string          timerName;

    Renderer targetRenderer;
    Vector4 timer;


    void Start()
    {
        if (string.IsNullOrEmpty(timerName))
        {
            timerName = "_GenericTimer";
        }
        if (targetRenderer == null)
        {
            targetRenderer       = gameObject.GetComponent<MeshRenderer>();
        }

        timer = new Vector4(0, 0, 0, 0);
    }



    // Update is called once per frame
    void Update()
    {
        if ((targetRenderer != null) && (timerName != null))
        {
            // Unscaled time keeps the loops running while Time.timeScale is zero.
            float t = Time.unscaledTime * 0.05f;     // 20.0 seconds loop
            float m = Time.unscaledTime;
            float s = Time.unscaledTime * 2.0f;
            float ms = Time.unscaledTime * 3.0f;
            t -= Mathf.Floor(t);                 // Get fractional part of t
            m -= Mathf.Floor(m);                 // Get fractional part of m
            s -= Mathf.Floor(s);                 // Get fractional part of s
            ms -= Mathf.Floor(ms);                 // Get fractional part of ms
            // Each channel stays in [0,1): x wraps every 20 s, y every 1 s, z every 0.5 s, w every
            // third of a second.
            timer.x = t;
            timer.y = m;
            timer.z = s;
            timer.w = ms;

            // sharedMaterial changes every renderer using this material.
            targetRenderer.sharedMaterial.SetVector(timerName, timer);
        }
    }
}
