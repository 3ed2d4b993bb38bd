/// <summary>
/// Adds 3 to the local player's POISON_BULLETS through ApplyBuff on all clients.
/// </summary>
public class CardEffect_PoisonBullets : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "POISON_BULLETS", 3f, (int)Buff.eType.Additive);
    }
}
