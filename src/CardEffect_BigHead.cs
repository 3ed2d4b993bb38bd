/// <summary>
/// Doubles every rival's HEAD_SIZE through an ApplyBuff RPC sent to all clients.
/// </summary>
public class CardEffect_BigHead : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "HEAD_SIZE", 2f, (int)Buff.eType.Multiplier);
    }
}
