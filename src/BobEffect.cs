/*
 * Moves this object's local position in a small cosine/sine pattern while the character walks on
 * the ground, to give a view bob. Each Update reads movement input, crouch and grounded state from
 * the character and advances two phase timers. The timers give an offset around the starting local
 * position, scaled by crouch and by how far the stick is pushed. SmoothDamp then eases the
 * transform toward that target. Standing still, being airborne or being locked resets the timers,
 * and the object eases back to its midpoint.
 */
using UnityEngine;

public class BobEffect : MonoBehaviour
{

    /// <summary>
    /// Phase added to the x and y timers on each Update call, not per second; with these defaults x
    /// cycles twice as fast as y.
    /// </summary>
    [SerializeField] private Vector2 bobbingSpeed = new Vector2(.36f, .18f);
    [SerializeField] private Vector2 bobbingAmount = new Vector2(.3f, .2f);
    [Space]

    [SerializeField] private Character m_character;

    /// <summary>
    /// Resting local x/y captured in Start; every offset is measured from it.
    /// </summary>
    private Vector2 m_midpoint = Vector2.zero;
    private Vector2 m_timer = Vector2.zero;
    private Vector3 m_bobVelocity;

    private const float TIMER_MAX = 2 * Mathf.PI;

    private void Start()
    {
        m_midpoint = new Vector2(this.transform.localPosition.x, this.transform.localPosition.y);
    }

    private void Update()
    {
        Vector2 movementAxis = m_character.Input.Movement;
        bool crouch = m_character.Movement.Crouching;
        bool grounded = m_character.Movement.Grounded;

        // A locked character is treated as idle and airborne, so the bob stops and settles back to
        // the midpoint.
        if(m_character.Locked)
        {
            movementAxis = Vector2.zero;
            crouch = false;
            grounded = false;
        }

        Vector2 l_newPositions = Vector2.zero;
        if((Mathf.Abs(movementAxis.x) == 0f && Mathf.Abs(movementAxis.y) == 0f) || !grounded)
        {
            // Reset timer
            m_timer = Vector2.zero;
        }
        else
        {
            // Titan slows the bob: 1/2.5 = 0.4, so a standing step of (.36, .18) becomes (.144,
            // .072).
            float speedBuff = 1f / (m_character.Buffs.IsBuffActive(BuffConstants.TITAN) ? 2.5f : 1f);

            // Calculates positions according to timers
            l_newPositions = new Vector2(Mathf.Cos(m_timer.x), Mathf.Sin(m_timer.y)); 

            // Increases timers
            m_timer += bobbingSpeed * (crouch ? .75f : 1f) * speedBuff;

            // Resets timer correctly
            if (m_timer.y > TIMER_MAX)
                m_timer.y -= TIMER_MAX;

            // Wrapping by 2π keeps the timers small without changing the cos/sin result.
            if (m_timer.x > TIMER_MAX)
                m_timer.x -= TIMER_MAX;
        }


        Vector2 l_movementOffset;
        // y is sin(timer.y), which is 0 right after a reset, so the first moving frame still
        // targets the midpoint.
        if (l_newPositions.y != 0)
        {
            // Multiplies avialable axis according to character state
            Vector2 l_noise = bobbingAmount * (crouch ? .4f : .8f); 

            // Calculates final noise
            Vector2 l_movementNoise = new Vector2(l_newPositions.x * l_noise.x, l_newPositions.y * l_noise.y);

            // Smooth movement coefficient
            float l_input = Mathf.Clamp01((Mathf.Abs(movementAxis.x) + Mathf.Abs(movementAxis.y)));
            // Input magnitude |x|+|y| is clamped to 0..1, so a half-pushed stick (0.5, 0) halves
            // the offset; with the default amount and no crouch the full offset is (.24, .16).
            l_movementNoise *= l_input;

            // Sets it's coordinates
            l_movementOffset = m_midpoint + l_movementNoise;
        }
        else
        {
            // Returns to it's original position
            l_movementOffset = m_midpoint;
        }


        // Final position and smooth translation
        Vector3 l_position = new Vector3(l_movementOffset.x, l_movementOffset.y, this.transform.localPosition.z);
        // The 0.1 s smoothing time damps the jump when the target snaps back to the midpoint.
        this.transform.localPosition = Vector3.SmoothDamp(this.transform.localPosition, l_position, ref m_bobVelocity, .1f);
    }
}
