// Stand-in for PUN 2's PhotonTransformView (Photon.Pun): on the owner's client it writes the
// transform's position and rotation into the view's stream; on the others it puts the copy where
// the owner last said. PUN's eases the copy there over one serialization interval; this one places
// it at once.
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonTransformView : MonoBehaviourPun, IPunObservable
    {
        public bool m_SynchronizePosition = true;
        public bool m_SynchronizeRotation = true;

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                if (m_SynchronizePosition) stream.SendNext(transform.position);
                if (m_SynchronizeRotation) stream.SendNext(transform.rotation);
            }
            else
            {
                if (m_SynchronizePosition) transform.position = (Vector3)stream.ReceiveNext();
                if (m_SynchronizeRotation) transform.rotation = (Quaternion)stream.ReceiveNext();
            }
        }
    }
}
