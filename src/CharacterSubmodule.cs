/*
 * Base class for character parts, whose public Init, Tick, Die and Reset calls each forward to a
 * protected virtual hook that subclasses override. Init must come first, because it stores the
 * Character that every hook reads through m_character. The stream methods are hooks for Photon
 * serialization, where SetStreamValues and GetStreamValues in a subclass must write and read the
 * same values in the same order.
 */
using Photon.Pun;
using UnityEngine;

/// <summary>
///     Components that perform some operations with or to the Character.
/// </summary>
public class CharacterSubmodule : MonoBehaviour
{
    // Private variables
    protected Character m_character;

    /// <summary>
    ///     Initializes the submodule with the main Character.
    /// </summary>
    /// <param name="character"></param>
    public void Init(Character character)
    {
        // Stored before InitInternal runs, since overrides read m_character there.
        m_character = character;
        InitInternal();
    }

    protected virtual void InitInternal()
    {
        
    }

    /// <summary>
    ///     Calls the module update actions.
    /// </summary>
    public void Tick(float deltaTime)
    {
        TickInternal(deltaTime);
    }
    
    protected virtual void TickInternal(float deltaTime)
    {

    }

    /// <summary>
    ///     Performs the actions of this submodule when the Character dies.
    /// </summary>
    public void Die()
    {
        DieInternal();
    }

    protected virtual void DieInternal()
    {

    }

    /// <summary>
    ///     Resets this submodule state values.
    /// </summary>
    public void Reset()
    {
        ResetInternal();
    }

    protected virtual void ResetInternal()
    {
    }

    /// <summary>
    ///     Receives the needed stream values.
    /// </summary>
    /// <param name="stream"></param>
    public virtual void GetStreamValues(PhotonStream stream)
    {

    }

    /// <summary>
    ///     Sets the needed stream values.
    /// </summary>
    /// <param name="stream"></param>
    public virtual void SetStreamValues(PhotonStream stream)
    {

    }
}
