/*
 * Cycles the shared material's main texture through `frames` at `fps` once Init is called. It
 * loops forever, or stops and hides the renderer after the last frame when `hideOnEnd` is set.
 */
using UnityEngine;

public class AnimatedTexture : MonoBehaviour {
    public float fps = 30.0f;
    public Texture2D[] frames;

    private int frameIndex;
	private MeshRenderer m_renderer;

    public bool hideOnEnd;

	private void OnEnable() {
		m_renderer = GetComponent<MeshRenderer>();
	}

	public void Init() {
		GetComponent<MeshRenderer>().enabled = true;
		
		frameIndex = 0;
		NextFrame();
		// Frame 0 is shown at once, and the repeats follow every interval; with fps 30 that is
		// every 1/30 s.
		InvokeRepeating("NextFrame", 1/fps, 1/fps);
	}

	void NextFrame() {
        // Changing sharedMaterial affects every renderer that uses this material, not only this
        // one.
        m_renderer.sharedMaterial.SetTexture("_MainTex", frames[frameIndex]);
        if(!hideOnEnd) {
            frameIndex = (frameIndex + 1) % frames.Length;            
        }
        else {
            frameIndex++;
            if(frameIndex >= frames.Length) {
                m_renderer.enabled = false;
                CancelInvoke("NextFrame");
            }
        }
	}
}
