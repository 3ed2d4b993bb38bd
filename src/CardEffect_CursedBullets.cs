/// <summary>
/// Adds -0.5 to each rival's BULLET_REGEN for a duration of 10, through ApplyTemporalBuff on all
/// clients.
/// </summary>
public class CardEffect_CursedBullets : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("ApplyTemporalBuff", Photon.Pun.RpcTarget.All, "BULLET_REGEN", -0.5f, (int)Buff.eType.Additive, 10f);
    }
}
