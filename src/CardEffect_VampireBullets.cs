/*
 * Adds 0.5 to the local player's BULLET_REGEN buff; two plays give 1.0.
 */
using UnityEngine;

public class CardEffect_VampireBullets : ICardEffect
{
    public void Activate()
    {
        const float BuffValue = 0.5f;

        GameManager.Instance.LocalPlayer.photonView.RPC(BuffConstants.APPLY_BUFF_METHOD, Photon.Pun.RpcTarget.All, BuffConstants.BULLET_REGEN, BuffValue, (int)Buff.eType.Additive);
    }
}
