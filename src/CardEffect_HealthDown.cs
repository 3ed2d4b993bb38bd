/*
 * For each rival, sends ApplyBuff on MAX_HEALTH with -50 as OVERRIDE, then 50 damage tagged
 * HealthDown.
 */
using UnityEngine;

public class CardEffect_HealthDown : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
        {
            rival.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "MAX_HEALTH", -50f, (int)Buff.eType.Override);
            rival.SendTakeDamageRPC(50f, eDamageType.DEFAULT, "HealthDown", 1f);
        }
    }
}
