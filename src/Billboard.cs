/*
 * Each frame turns this object's forward axis opposite the local player's forward, so it faces
 * back toward the player. It does nothing while there is no local player.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
	void Update () {
        if(GameManager.Instance.LocalPlayer == null) return;
        
		Vector3 pointToLook = -GameManager.Instance.LocalPlayer.transform.forward;
		transform.LookAt(pointToLook + transform.position, Vector3.up);
	}
}
