/*
 * Sweeps a mesh's texture offset vertically for a one-shot shine, hides the renderer when the
 * sweep ends, and can replay it after a delay.
 */
using UnityEngine;
using System.Collections;

public class EffectKiraUVAnimation : MonoBehaviour {

    public MeshRenderer m_MeshRenderer;
    public Vector2 offset;
    
    public bool isLoop;
    public float loopDelayTime;
    
    Material material;
    
    void Start () 
	{
        material = GetComponent<MeshRenderer>().material;
        // Queue 4000 is Unity's overlay range, drawn after opaque and transparent geometry.
        material.renderQueue = 4000;
        offset = new Vector2(0f, 0f);
    }
    
    void Update () 
	{
        if (m_MeshRenderer.enabled)
		{
            // At 0.1 per frame the sweep takes about ten frames, no matter the frame rate.
            offset.y += 0.1f;

            if (offset.y >= 1f)
            {
                offset.y = 1f;
                m_MeshRenderer.enabled = false;

                if (isLoop)
                {
                    // Update skips while the renderer is disabled, so this coroutine is started
                    // once per sweep.
                    StartCoroutine(ReStart());
                }
            }

            material.mainTextureOffset = offset;
        }
    }
    
    IEnumerator ReStart() 
	{
        yield return new WaitForSeconds(loopDelayTime);

        offset.y = 0f;
        m_MeshRenderer.enabled = true;
    }
}
