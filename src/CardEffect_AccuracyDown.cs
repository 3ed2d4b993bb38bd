/// <summary>
/// Sends each rival an ApplyBuff RPC to all clients multiplying ACCURACY by 1.5.
/// </summary>
public class CardEffect_AccuracyDown : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "ACCURACY", 3f / 2f, (int)Buff.eType.Multiplier);
    }
}
