/*
 * Rolls this transform about its local z axis against horizontal input, e.g. full right input
 * eases z toward -2 degrees within about 0.025 seconds, and holds the current angle while the
 * character is locked.
 */
using UnityEngine;

public class PivotEffect : MonoBehaviour
{
	// ---------------------------------------

	[SerializeField] private Character m_character;

	// ---------------------------------------

	private float pivotVelocity;

	// ---------------------------------------

	private void Update()
	{
		if (!m_character.Locked)
		{
			float pivotTarget = -Input.GetAxis("Horizontal") * 2.0f;

			Vector3 localEuler = transform.localEulerAngles;
			localEuler.z = Mathf.SmoothDampAngle(localEuler.z, pivotTarget, ref pivotVelocity, 0.025f);
			transform.localEulerAngles = localEuler;
		}
	}
}
