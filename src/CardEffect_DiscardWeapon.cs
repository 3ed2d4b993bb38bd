/*
 * Makes every rival equip the match's initialWeapon, through an EquipWeapon RPC sent to all
 * clients.
 */
using UnityEngine;

public class CardEffect_DiscardWeapon : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("EquipWeapon", Photon.Pun.RpcTarget.All, (string)MatchSettings.Instance.initialWeapon);
    }
}
