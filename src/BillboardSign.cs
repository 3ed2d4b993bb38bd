/*
 * Flickers a sign by setting its emission color each frame to a random grey between 0.92 and 1.
 */
using UnityEngine;

public class BillboardSign : MonoBehaviour {
	[SerializeField] protected Renderer m_rend = null;
	protected Material m_mat = null;
	protected float m_tiltValue = 0.0f;

	public void Start() {
		if(m_rend == null) {
			m_rend = GetComponentInChildren<Renderer>();
		}
		// Reading `material` gives this renderer its own material instance, so the flicker stays
		// on this sign.
		m_mat = m_rend.material;
		m_tiltValue = 1.0f;
	}

	private void Update () {
		m_tiltValue = Random.Range(0.92f, 1.0f);
		m_mat.SetColor("_EmissionColor", new Color(m_tiltValue, m_tiltValue, m_tiltValue, 1.0f));
	}
}
