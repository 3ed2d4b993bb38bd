/*
 * Calls DoubleJumpBuff directly on the local player's Movement, sending no RPC.
 */
using UnityEngine;

public class CardEffect_DoubleJump : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.Movement.DoubleJumpBuff();
    }
}
