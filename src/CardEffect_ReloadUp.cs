/// <summary>
/// Multiplies the local player's RELOAD_TIME by 2 through ApplyBuff on all clients.
/// </summary>
public class CardEffect_ReloadUp : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "RELOAD_TIME", 2f, (int)Buff.eType.Multiplier);
    }
}
