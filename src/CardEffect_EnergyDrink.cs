/// <summary>
/// Overrides the local player's ENERGY_DRINK with 1.4 for a duration of 8, on all clients.
/// </summary>
public class CardEffect_EnergyDrink : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyTemporalBuff", Photon.Pun.RpcTarget.All, "ENERGY_DRINK", 3.5f / 2.5f, (int)Buff.eType.Override, 8f);
    }
}
