/*
 * Restores 30 health to the local player through SendRestoreHealthRPC.
 */
using UnityEngine;

public class CardEffect_Medkit : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.SendRestoreHealthRPC(30f, eDamageType.RESTORE_DEFAULT);
    }
}
