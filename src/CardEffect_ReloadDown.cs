/// <summary>
/// Multiplies each rival's RELOAD_TIME by 0.5 through an ApplyBuff RPC sent to all clients.
/// </summary>
public class CardEffect_ReloadDown : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "RELOAD_TIME", 1 / 2f, (int)Buff.eType.Multiplier);
    }
}
