/*
 * Steps a logo through a serialized list of on/off light states, holding each for its own time in
 * seconds and wrapping back to the first after the last. The list must have at least one entry
 * when Start runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GaltevexLogo : MonoBehaviour {
	[SerializeField] protected Renderer m_logo = null;
	[SerializeField] protected List<LogoLight> m_lights = null;
	protected Material m_mat = null;
	protected int m_index = 0;
	protected float m_timer = 0.0f;

	private void Start () {
		m_mat = m_logo.material;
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

	protected void ApplyLight(LogoLight light) {
		// On shows a white color with white emission; off shows gray with black emission, so the
		// logo looks unlit.
		m_mat.SetColor("_Color", light.on ? Color.white : Color.gray);
		m_mat.SetColor("_EmissionColor", light.on ? Color.white : Color.black);
		m_timer = light.time;
	}
}

/// <summary>
/// One step of the sequence: whether the logo is lit and for how many seconds.
/// </summary>
[System.Serializable]
public class LogoLight {
    public bool on = false;
    public float time = 0.0f;
}
