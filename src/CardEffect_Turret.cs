/*
 * Asks every client to run SpawnTurret on the local player.
 */
using UnityEngine;

internal class CardEffect_Turret : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("SpawnTurret", Photon.Pun.RpcTarget.All);
    }
}
