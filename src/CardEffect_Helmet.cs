/// <summary>
/// Overrides the local player's HELMET with 1 - 0.7, which is 0.3, on all clients.
/// </summary>
public class CardEffect_Helmet : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "HELMET", 1 - 0.7f, (int)Buff.eType.Override);
    }
}
