/*
 * Sends MAX_HEALTH 50 as OVERRIDE to the local player, then restores 50 health through
 * SendRestoreHealthRPC.
 */
using UnityEngine;

public class CardEffect_HealthUp : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "MAX_HEALTH", 50f, (int)Buff.eType.Override);
        GameManager.Instance.LocalPlayer.SendRestoreHealthRPC(50f, eDamageType.RESTORE_DEFAULT);
    }
}
