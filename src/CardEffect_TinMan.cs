/*
 * Gives the local player METAL_BODY for 5 seconds on every client.
 */
using UnityEngine;

public class CardEffect_TinMan : ICardEffect
{
    public void Activate()
    {
        const float BuffValue = 0f;
        const float BuffDuration = 5f;
        const Buff.eType BuffType = Buff.eType.Override;

        // Playing it again while active adds another 5 s to the remaining timer.
        GameManager.Instance.LocalPlayer.photonView.RPC(BuffConstants.APPLY_TEMPORAL_BUFF_METHOD, Photon.Pun.RpcTarget.All, BuffConstants.METAL_BODY, BuffValue, (int)BuffType, BuffDuration);
    }
}
