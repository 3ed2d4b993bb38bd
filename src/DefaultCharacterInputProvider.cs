/*
 * Samples Unity's legacy Input on each Tick into read-only properties that other character code
 * polls, and mirrors part of them over a Photon stream. Init clears every value, and each Tick
 * then overwrites them. Only Movement, Aim and Crouch cross the network, so on a receiving
 * instance the shoot, jump, scope and reload flags keep whatever was last set locally.
 */
using Photon.Pun;
using UnityEngine;

public class DefaultCharacterInputProvider : MonoBehaviour, ICharacterInputProvider
{
	// -----------------------

	public Vector2 Movement { get; private set; }
	public Vector2 Aim { get; private set; }
	public bool Crouch { get; private set; }
	public bool Jump { get; private set; }
	public bool ShootHold { get; private set; }
	public bool Shoot { get; private set; }
	public bool SecondaryShootHold { get; private set; }
	public bool SecondaryShoot { get; private set; }
	public bool Scope { get; private set; }
	public bool Reload { get; private set; }

	// -----------------------

	public void Init()
	{
		Reset();
	}

	// -----------------------

	public void Tick(float deltaTime)
	{
		// Normalizing gives diagonal input the same length as straight input and also rounds
		// partial axis values up to full length, e.g. (0.3, 0) becomes (1, 0); zero input stays
		// zero.
		Movement = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")).normalized;
		Aim = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		Crouch = Input.GetKey(KeyCode.LeftControl);
		Jump = Input.GetKeyDown(KeyCode.Space);
		Shoot = Input.GetMouseButtonDown(0);
		ShootHold = Input.GetMouseButton(0);
		SecondaryShoot = Input.GetMouseButtonDown(1);
		SecondaryShootHold = Input.GetMouseButton(1);
		// Scope reads the same right mouse button as SecondaryShootHold, so the two are always
		// true together.
		Scope = Input.GetMouseButton(1);
		Reload = Input.GetKeyDown(KeyCode.R);
	}

	// -----------------------

	public void Reset()
	{
		Movement = Vector2.zero;
		Aim = Vector2.zero;
		Crouch = false;
		Jump = false;
		Shoot = false;
		ShootHold = false;
		SecondaryShoot = false;
		SecondaryShootHold = false;
		Scope = false;
		Reload = false;
	}

	// -----------------------

	public void GetStreamValues(PhotonStream stream)
	{
		// Reads values in exactly the order SetStreamValues writes them; changing one method
		// without the other misaligns every later value in the stream.
		Movement = (Vector2)stream.ReceiveNext();
		Aim = (Vector2)stream.ReceiveNext();
		Crouch = (bool)stream.ReceiveNext();
	}

	// -----------------------

	public void SetStreamValues(PhotonStream stream)
	{
		stream.SendNext(Movement);
		stream.SendNext(Aim);
		stream.SendNext(Crouch);
	}
}
