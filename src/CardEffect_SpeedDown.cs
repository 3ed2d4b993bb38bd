/*
 * Slows every rival: their SPEED is multiplied by 0.625, and a SPEED_DOWN marker buff is set on
 * them.
 */
using UnityEngine;

public class CardEffect_SpeedDown : ICardEffect
{
    public void Activate()
    {
        const float Multiplier = 0.625f;
        const float BuffValue = 1f;

        foreach(Character rival in GameManager.Instance.RivalPlayers)
        {
            // RpcTarget.All makes every client apply the same buff to its copy of the rival,
            // keeping the buff state matched.
            rival.photonView.RPC(BuffConstants.APPLY_BUFF_METHOD, Photon.Pun.RpcTarget.All, BuffConstants.SPEED, Multiplier, (int)Buff.eType.Multiplier);
            rival.photonView.RPC(BuffConstants.APPLY_BUFF_METHOD, Photon.Pun.RpcTarget.All, BuffConstants.SPEED_DOWN, BuffValue, (int)Buff.eType.Override);
        }
    }
}
