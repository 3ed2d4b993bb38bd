/// <summary>
/// Sends InvisibleHealthBuff on each rival's view to every client except this one.
/// </summary>
public class CardEffect_InvisibleHealth : ICardEffect
{
    public void Activate()
    {
        foreach(var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("InvisibleHealthBuff", Photon.Pun.RpcTarget.Others);
    }
}
