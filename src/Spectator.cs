/*
 * Drives a free-flying camera rig only on the owning client. For the owner, Start enables the
 * camera and locks the cursor, and Update moves and turns the transform from keyboard and mouse
 * input each frame. On other clients the camera stays off and the transform is never moved here.
 */
using Photon.Pun;
using UnityEngine;

public class Spectator : MonoBehaviourPun
{
	// --------------------------------

	[SerializeField] private float m_speed;
	[SerializeField] private float m_mouseSensitivity;
	[Space]
	[SerializeField] private bool m_invertX;
	[SerializeField] private bool m_invertY;
	[Space]
	[SerializeField] private GameObject m_camera;

	// --------------------------------

	private void Start()
	{
		m_camera.SetActive(photonView.IsMine);

		if (photonView.IsMine)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
	}

	// --------------------------------

	private void Update()
	{
		if (photonView.IsMine)
		{
			float deltaTime = Time.deltaTime;
			Vector2 wasdInput = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")).normalized;
			Vector2 mouseInput = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
			float currentSpeed = m_speed;
			if (Input.GetKey(KeyCode.LeftShift))
				currentSpeed *= 1.35f;

			var newPosition = transform.position;
			// Normalizing the combined direction keeps diagonal speed equal to straight speed.
			// Shift multiplies speed by 1.35, and E or Q add vertical motion at 0.8 of that speed,
			// with E winning if both are held.
			newPosition += (transform.forward * wasdInput.y + transform.right * wasdInput.x).normalized * currentSpeed * deltaTime;

			if (Input.GetKey(KeyCode.E))
				newPosition += transform.up * currentSpeed * deltaTime * 0.8f;
			else if (Input.GetKey(KeyCode.Q))
				newPosition -= transform.up * currentSpeed * deltaTime * 0.8f;

			transform.position = newPosition;

			var newEuler = transform.eulerAngles;
			newEuler.y += mouseInput.x * m_mouseSensitivity * deltaTime * (m_invertX ? -1 : 1);
			newEuler.x -= mouseInput.y * m_mouseSensitivity * deltaTime * (m_invertY ? -1 : 1);
			// eulerAngles reports pitch in 0..360, so looking up 10 degrees reads as 350; shifting
			// it to -10 lets the ±80 clamp work on both sides.
			if (newEuler.x > 180f) newEuler.x -= 360f;
			newEuler.x = Mathf.Clamp(newEuler.x, -80f, 80f);
			transform.eulerAngles = newEuler;
		}
	}
}
