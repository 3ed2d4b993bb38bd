/// <summary>
/// Multiplies each rival's DAMAGE by 2.5/3.5, about 0.714, through ApplyBuff on all clients.
/// </summary>
public class CardEffect_DamageDown : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "DAMAGE", 2.5f / 3.5f, (int)Buff.eType.Multiplier);
    }
}
