/// <summary>
/// Sends CancelJump on each rival's view to every client except this one.
/// </summary>
public class CardEffect_NoJump : ICardEffect
{
    public void Activate()
    {
        foreach(var rival in GameManager.Instance.RivalPlayers)
            rival.photonView.RPC("CancelJump", Photon.Pun.RpcTarget.Others);
    }
}
