/*
 * Per-character input source: it exposes movement, aim and button states, advances with Tick, and
 * writes or reads its values through a Photon stream for network sync.
 */
using Photon.Pun;
using UnityEngine;
public interface ICharacterInputProvider
{
    Vector2 Movement { get; }
    Vector2 Aim { get; }
    bool Crouch { get; }
    bool Jump { get; }
    bool ShootHold { get; }
    bool Shoot { get; }
    bool SecondaryShootHold { get; }
    bool SecondaryShoot { get; }
    bool Scope { get; }
    bool Reload { get; }

    void Init();
    void Tick(float deltaTime);
    void Reset();
    void GetStreamValues(PhotonStream stream);
    void SetStreamValues(PhotonStream stream);
}
