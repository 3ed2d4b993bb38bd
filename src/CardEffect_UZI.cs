/*
 * Asks every client to equip the "UZI" weapon on the local player.
 */
using UnityEngine;

public class CardEffect_UZI : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("EquipWeapon", Photon.Pun.RpcTarget.All, "UZI");
    }
}
