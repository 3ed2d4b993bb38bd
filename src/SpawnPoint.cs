/*
 * Marks a spawn location with an IsFree flag and exposes its position and rotation; on Awake it
 * drops onto the surface below it.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    #region Properties
    public bool IsFree { get; set; }
    public Vector3 Position => transform.position;
    public Vector3 Euler => transform.eulerAngles;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        SnapToFloor();
    }
    #endregion

    #region Class Methods
    // Moves the spawn point down so it doesn't float.
    private void SnapToFloor()
    {
        // The ray starts 0.1 units above along local up, so a point resting on the floor still
        // hits it, and reaches 10 units down; with no hit the position stays unchanged.
        if (Physics.Raycast(transform.position + transform.up * 0.1f, -transform.up, out var hit, 10.0f))
        {
            transform.position = hit.point;
        }
    }
    #endregion
}
