/*
 * Doubles the local player's MAGAZINE through ApplyBuff, then doubles current ammo, both on all
 * clients.
 */
using UnityEngine;

public class CardEffect_MagazineUp : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "MAGAZINE", 2f, (int)Buff.eType.Multiplier);
        GameManager.Instance.LocalPlayer.photonView.RPC("MultiplyCurrentAmmo", Photon.Pun.RpcTarget.All, 2f);
    }
}
