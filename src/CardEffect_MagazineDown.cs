/// <summary>
/// For each rival, halves MAGAZINE through ApplyBuff, then halves current ammo with
/// MultiplyCurrentAmmo; both RPCs go to all clients, in that order.
/// </summary>
public class CardEffect_MagazineDown : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
        {
            rival.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "MAGAZINE", 0.5f, (int)Buff.eType.Multiplier);
            rival.photonView.RPC("MultiplyCurrentAmmo", Photon.Pun.RpcTarget.All, 1f / 2f);
        }
    }
}
