class CardEffect_BulletTime : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("BulletTime", Photon.Pun.RpcTarget.All, 3.5f);
    }
}
