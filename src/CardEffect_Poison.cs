/// <summary>
/// Adds -2 to each rival's HEALTH_REGEN for a duration of 8, through ApplyTemporalBuff on all
/// clients.
/// </summary>
public class CardEffect_Poison : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("ApplyTemporalBuff", Photon.Pun.RpcTarget.All, "HEALTH_REGEN", -2f, (int)Buff.eType.Additive, 8f);
    }
}
