/*
 * Controls how a character looks. Of the serialized renderer sets, it shows only the one whose key
 * matches the current character id. It hides the owner's own model and shows other characters with
 * an outline. Each tick it follows buff state: head scale for HEAD_SIZE, body scale for TITAN,
 * buff-specific objects, and a metallic look for METAL_BODY. Show, hide and metallic calls do
 * nothing until SetCharacterId has set an id found in the renderer dictionary.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CharacterVisualsController : CharacterSubmodule
{
    [SerializeField] protected List<PairStringCharacterRenderer> m_renderers;
    [Space]

    [SerializeField] protected Transform m_headTransform;
    [SerializeField] protected Transform m_bodyTransform;
    [SerializeField] protected List<PairStringGameObjects> m_buffVisuals;

    protected Dictionary<string, CharacterRendererData> m_rendererDictionary;

    protected string m_characterId;

    public float CurrentBodyBuff { get; protected set; }
    protected float m_currentHeadBuff;

    [Space]
    [SerializeField] protected float m_baseScale;
    protected Vector3 m_bodyVelocity;

    public Transform Head => m_headTransform;

    protected override void InitInternal()
    {
        // ToDictionary keys the renderer data by string, and that key is looked up with
        // m_characterId.
        m_rendererDictionary = m_renderers.ToDictionary();

        // Everything starts hidden; the ResetInternal path then shows or hides the selected
        // renderer.
        HideAll();

        ResetHead();
        ResetBody();
    }


    protected override void ResetInternal()
    {
        // Returns early when there is no character reference yet.
        if(m_character == null)
            return;

        ResetHead();
        ResetBody();

        // The owner sees through its own eyes, so its model is hidden; others see it with a black
        // outline.
        if(m_character.IsOwner)
            Hide();
        else
            ShowWithOutline(Color.black);
    }

	protected override void DieInternal()
	{
        // On death the model is shown even to its owner.
        ShowWithOutline(Color.black);
    }

    protected override void TickInternal(float deltaTime)
    {
        base.TickInternal(deltaTime);

        RefreshHeadBuff();
        RefreshBodyBuff();

        foreach(PairStringGameObjects pair in m_buffVisuals)
		{
            bool buffActive = m_character.Buffs.IsBuffActive(pair.key);
            // Buff objects show only while the buff is active, and only to other clients or once
            // this character is dead.
            bool shouldActivate = buffActive && (!m_character.IsOwner || m_character.Health.IsDead);

            foreach(GameObject visual in pair.values)
			{
                visual.SetActive(shouldActivate);
			}
        }

        bool hasMetalBodyBuff = m_character.Buffs.IsBuffActive(BuffConstants.METAL_BODY);
        RefreshMetallic(hasMetalBodyBuff);
    }

    public void Hide()
    {
        if(string.IsNullOrEmpty(m_characterId))
            return;

        if(!m_rendererDictionary.ContainsKey(m_characterId))
            return;

        m_rendererDictionary[m_characterId].Show(show: false, outline: false);
    }

    public void RefreshMetallic(bool metallic)
    {
        if(string.IsNullOrEmpty(m_characterId))
            return;

        if(!m_rendererDictionary.ContainsKey(m_characterId))
            return;

        m_rendererDictionary[m_characterId].SetMetallic(metallic);
    }

    public void HideAll()
    {
        foreach(KeyValuePair<string, CharacterRendererData> pair in m_rendererDictionary)
        {
            pair.Value.Show(show: false, outline: false);
        }
    }
    public void ShowWithoutOutline()
    {
        if(string.IsNullOrEmpty(m_characterId))
            return;

        if(!m_rendererDictionary.ContainsKey(m_characterId))
            return;

        m_rendererDictionary[m_characterId].Show(show: true, outline: false);
    }

    public void ShowWithOutline(Color outlineColor)
    {
        if(string.IsNullOrEmpty(m_characterId))
            return;

        if(!m_rendererDictionary.ContainsKey(m_characterId))
            return;

        m_rendererDictionary[m_characterId].Show(show: true, outline: true, outlineColor: outlineColor);
    }

    public void SetCharacterId(string characterId)
    {
        m_characterId = characterId;
    }

    protected void RefreshHeadBuff()
    {
        float currentBuff = m_character.Buffs.GetCurrentBuff(BuffConstants.HEAD_SIZE, 1f);

        // A tween starts only when the value changes, so the 0.4 s scale isn't restarted every
        // frame; DOKill stops any tween still running.
        if(m_currentHeadBuff != currentBuff)
        {
			m_currentHeadBuff = currentBuff;

			m_headTransform.DOKill();
			m_headTransform.DOScale(currentBuff, .4f);
		}
    }

    protected void RefreshBodyBuff()
	{
		bool titanBuff = m_character.Buffs.IsBuffActive(BuffConstants.TITAN);
		bool isDead = m_character.Health.IsDead;
        // TITAN targets 2.5× the base scale (m_baseScale 1 gives 2.5), and the body returns to 1×
        // while dead.
        CurrentBodyBuff = !titanBuff || isDead ? 1f : 2.5f;

        // Unscaled delta time keeps the growth rate steady while game time is slowed.
        m_bodyTransform.localScale = Vector3.SmoothDamp(m_bodyTransform.localScale, Vector3.one * m_baseScale * CurrentBodyBuff, ref m_bodyVelocity, .25f, Mathf.Infinity, Time.unscaledDeltaTime);
	}

    protected void ResetHead()
	{
        m_currentHeadBuff = 1f;

        m_headTransform.DOKill();
        // The head scale is set straight back to one with no tween, after any running tween is
        // killed.
        m_headTransform.localScale = Vector3.one;
    }

    protected void ResetBody()
    {
        CurrentBodyBuff = 1f;

        m_bodyTransform.localScale = Vector3.one * m_baseScale;
    }
}
