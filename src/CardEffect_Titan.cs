/*
 * Gives the local player the lasting TITAN buff, which enlarges the body and slows the view bob,
 * and restores 200 health.
 */
using UnityEngine;

public class CardEffect_Titan : ICardEffect
{
    public void Activate()
    {
        const float BuffValue = 1f;
        const Buff.eType BuffType = Buff.eType.Override;

        GameManager.Instance.LocalPlayer.photonView.RPC(BuffConstants.APPLY_BUFF_METHOD, Photon.Pun.RpcTarget.All, BuffConstants.TITAN, BuffValue, (int)BuffType);
        GameManager.Instance.LocalPlayer.SendRestoreHealthRPC(200f, eDamageType.RESTORE_DEFAULT);
    }
}
