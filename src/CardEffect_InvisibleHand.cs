/// <summary>
/// Sends InvisibleHandBuff on each rival's view to every client except this one.
/// </summary>
public class CardEffect_InvisibleHand : ICardEffect
{
    public void Activate()
    {
        foreach (var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("InvisibleHandBuff", Photon.Pun.RpcTarget.Others);
    }
}
