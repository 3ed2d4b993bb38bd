/*
 * Smoothly damps each Euler angle of a vector toward its target with Mathf.SmoothDampAngle, which
 * takes the shorter way around 360 degrees. For example, going from 350 to 10 moves by +20, not
 * -340.
 */
using UnityEngine;

public static class Vector3Extensions {
    /// <summary>
    /// `velocity` must be kept by the caller between calls.
    /// </summary>
    public static Vector3 SmoothDampAngle(this Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime) {
        current.x = Mathf.SmoothDampAngle(current.x, target.x, ref velocity.x, smoothTime);
        current.y = Mathf.SmoothDampAngle(current.y, target.y, ref velocity.y, smoothTime);
        current.z = Mathf.SmoothDampAngle(current.z, target.z, ref velocity.z, smoothTime);

        return current;
    }
}
