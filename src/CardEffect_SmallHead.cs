/// <summary>
/// Halves the local player's HEAD_SIZE through an ApplyBuff RPC to all clients.
/// </summary>
public class CardEffect_SmallHead : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "HEAD_SIZE", 0.5f, (int)Buff.eType.Multiplier);
    }
}
