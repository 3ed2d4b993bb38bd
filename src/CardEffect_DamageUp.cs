/// <summary>
/// Multiplies the local player's DAMAGE by 3.5/2.5, which is 1.4, on all clients.
/// </summary>
public class CardEffect_DamageUp : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "DAMAGE", 3.5f / 2.5f, (int)Buff.eType.Multiplier);
    }
}
