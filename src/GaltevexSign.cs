/*
 * Runs two separately lit sign parts, brain and wash, through a looping list of steps. Each step
 * sets whether each part is lit and how long the step lasts.
 */
using UnityEngine;
using System.Collections.Generic;

public class GaltevexSign : MonoBehaviour {
	[SerializeField] protected Renderer m_brainRend = null;
	[SerializeField] protected Renderer m_washRend = null;
	[SerializeField] protected List<GalteVexLight> m_lights = null;
	protected Material m_brainMat = null;
	protected Material m_washMat = null;
	protected int m_index = 0;
	protected float m_timer = 0.0f;

	private void Start () {
		m_brainMat = m_brainRend.material;
		m_washMat = m_washRend.material;
		// Step 0 is applied at start, so the first advance in Update moves to step 1 once step 0's
		// time has run out.
		ApplyLight(m_lights[0]);
		m_index = 0;
	}
	
	private void Update () {
		m_timer -= Time.deltaTime;
		if(m_timer <= 0.0f) {
			++m_index;
			if(m_index >= m_lights.Count) {
				m_index = 0;
			}
			ApplyLight(m_lights[m_index]);
		}
	}

	/// <summary>
	/// Each part gets white color and emission when lit, and gray with black emission when unlit.
	/// </summary>
	protected void ApplyLight(GalteVexLight light) {
		m_brainMat.SetColor("_Color", light.brain ? Color.white : Color.gray);
		m_brainMat.SetColor("_EmissionColor", light.brain ? Color.white : Color.black);
		m_washMat.SetColor("_Color", light.wash ? Color.white : Color.gray);
		m_washMat.SetColor("_EmissionColor", light.wash ? Color.white : Color.black);
		m_timer = light.time;
	}
}

/// <summary>
/// For example, brain true, wash false, time 0.5 lights only the brain part for half a second.
/// </summary>
[System.Serializable]
public class GalteVexLight {
    public bool brain = false;
    public bool wash = false;
    public float time = 0.0f;
}
