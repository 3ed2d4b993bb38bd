/*
 * Multiplies the local player's SPEED buff by 1.6 on all clients.
 */
using UnityEngine;

public class CardEffect_SpeedUp : ICardEffect
{
    public void Activate()
    {
        const float Multiplier = 1.6f;

        // If there is no SPEED buff yet, it is created with value 1.6.
        GameManager.Instance.LocalPlayer.photonView.RPC(BuffConstants.APPLY_BUFF_METHOD, Photon.Pun.RpcTarget.All, BuffConstants.SPEED, Multiplier, (int)Buff.eType.Multiplier);
    }
}
