/*
 * Builds and animates the character choice screen. For each character it pairs a pooled widget
 * with a pooled preview renderer, keyed by character id. A click stores the choice in
 * User.Instance.CharacterID. The pools and collections are created in InitInternal, so Init must
 * run before CreateWidget. Showing first highlights the stored character, then slides the widgets
 * in one after another with the play button last; hiding runs the reverse. Play and back both
 * save, hide this menu, and then show the main menu.
 */
using System;
using System.Collections.Generic;
using GunGodz.SaveLoad;
using GunGodz.Users;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CharacterSelectionMenu
/// </summary>
public class CharacterSelectionMenu : MenuBase<CharacterSelectionMenu>
{
    /// <summary>
    /// the widget prefab
    /// </summary>
    [Space]
    [SerializeField] protected CharacterSelectionWidget m_widgetPrefab;

    /// <summary>
    /// The widget container
    /// </summary>
    [SerializeField] protected Transform m_widgetContainer;

    /// <summary>
    /// The renderer prefab
    /// </summary>
    [SerializeField] protected CharacterSelectionRenderer m_rendererPrefab;

    /// <summary>
    /// the renderer container
    /// </summary>
    [SerializeField] protected Transform m_rendererContainer;

    /// <summary>
    /// the play button
    /// </summary>
    [Space]
    [SerializeField] protected Button m_playButton;

    /// <summary>
    /// the rect transform of the play button
    /// </summary>
    [Space]
    [SerializeField] protected RectTransform m_buttonRect;

    /// <summary>
    /// the out position of the button 
    /// </summary>
    [SerializeField] protected float m_outPosX;

    /// <summary>
    /// the in position of the button
    /// </summary>
    [SerializeField] protected float m_inPosX;

    protected InternalPool<CharacterSelectionWidget> m_widgetPool;

    /// <summary>
    /// Widgets are keyed by character id, so creating a second widget for the same id throws from
    /// Dictionary.Add.
    /// </summary>
    protected Dictionary<string, CharacterSelectionWidget> m_widgets;

    protected InternalPool<CharacterSelectionRenderer> m_rendererPool;

    protected List<CharacterSelectionRenderer> m_renderers;

    /// <summary>
    /// init the menu
    /// </summary>
    protected override void InitInternal()
    {
        m_widgetPool = new InternalPool<CharacterSelectionWidget>(m_widgetPrefab, m_widgetContainer, 5);

        m_widgets = new Dictionary<string, CharacterSelectionWidget>();

        m_rendererPool = new InternalPool<CharacterSelectionRenderer>(m_rendererPrefab, m_rendererContainer, 5);

        m_renderers = new List<CharacterSelectionRenderer>();

        // Clearing the listeners first stops a repeated init from adding the handler twice, which
        // would run the save and menu switch twice per click.
        m_playButton.onClick.RemoveAllListeners();
        m_playButton.onClick.AddListener(OnPlayButtonClicked);
    }

    /// <summary>
    /// on widget clicked
    /// set the widget data
    /// </summary>
    protected void OnWidgetClick(CharacterSelectionWidget widget)
    {
        // The choice is stored on the user before the visuals change. All widgets are reset and
        // then only the clicked one is marked, so exactly one widget shows as selected.
        User.Instance.CharacterID = widget.Character.characterId;

        SetAllAsUnselected();

        widget.SetAsSelected();
    }

    /// <summary>
    /// set all as unselected
    /// </summary>
    protected void SetAllAsUnselected()
    {
        foreach (CharacterSelectionWidget widget in m_widgets.Values)
        {
            widget.SetAsUnselected();
        }
    }

    /// <summary>
    /// create a widget
    /// </summary>
    public void CreateWidget(string characterId, float rendererPosX, bool isEven)
    {
        CharacterSelectionWidget widget = m_widgetPool.Spawn();

        CharacterSelectionRenderer renderer = CreateRenderer(characterId, rendererPosX);

        widget.Init(renderer, characterId);

        widget.onWidgetClicked = OnWidgetClick;

        // Moving each new widget to the last sibling keeps the widgets in creation order inside
        // the container.
        widget.transform.SetAsLastSibling();

        widget.SetAsUnselected();

        widget.RotateBackground(isEven ? 0 : 180);

        // Even widgets start at -m_outPosY and odd ones at +m_outPosY. HideInstantlyInternal uses
        // the same sides when it goes through the widgets in order.
        widget.HideInstantly(!isEven);

        m_widgets.Add(characterId, widget);
    }

    /// <summary>
    /// select character from menu
    /// </summary>
    /// <param name="characterId"></param>
    public void SelectCharacterWidget(string characterId)
    {
        // Throws KeyNotFoundException if no widget was created for the id, for example when the
        // stored CharacterID names a character that was not loaded.
        OnWidgetClick(m_widgets[characterId]);
    }

    /// <summary>
    /// create the renderer according to the character id
    /// </summary>
    /// <param name="characterId"></param>
    /// <param name="posX"></param>
    /// <returns></returns>
    protected CharacterSelectionRenderer CreateRenderer(string characterId, float posX)
    {
        CharacterSelectionRenderer renderer = m_rendererPool.Spawn();

        renderer.transform.position = new Vector3(posX, 0, 0);

        renderer.Init(characterId);

        m_renderers.Add(renderer);

        return renderer;
    }

    /// <summary>
    /// play button clicked, open the main menu
    /// </summary>
    protected async void OnPlayButtonClicked()
    {
        // The save runs before the hide animation starts. Each await lets the hide finish before
        // the main menu begins to show.
        SaveService.Instance.Save();
        await Hide();
        await MainMenu.Instance.Show();
    }

    /// <summary>
    /// due to back button clicked
    /// </summary>
    protected override void OnBackButtonClickedInternal()
    {
        // Back does the same as play: the current choice is saved and the main menu opens. The
        // call is not awaited here.
        OnPlayButtonClicked();
    }

    /// <summary>
    /// before show the menu
    /// </summary>
    protected override void PreShow()
    {
        base.PreShow();

        // The selection is applied before the show tween, so the stored character is already
        // highlighted as the widgets slide in.
        SelectCharacterWidget(User.Instance.CharacterID);
    }

    /// <summary>
    /// show the menu
    /// </summary>
    /// <returns></returns>
    protected override Tween ShowInternal()
    {
        Sequence sequence = DOTween.Sequence();

        float delay = 0f;

        foreach (CharacterSelectionWidget widget in m_widgets.Values)
        {
            // Each widget starts 0.1 s after the one before and moves for 0.2 s. With three
            // widgets they start at 0.1, 0.2 and 0.3; the button then starts at 0.4 and ends at
            // 0.6.
            sequence.Insert(delay + 0.1f, widget.Show(0.2f));
            delay += 0.1f;
        }

        sequence.Insert(delay + 0.1f,
            m_buttonRect.DOAnchorPosX(m_inPosX, 0.2f).SetEase(Ease.OutBack, 1.15f));

        return sequence;
    }

    /// <summary>
    /// hide the menu
    /// </summary>
    /// <returns></returns>
    protected override Tween HideInternal()
    {
        Sequence sequence = DOTween.Sequence();

        // The button slides out first, for 0.2 s. Widget hides are inserted at absolute times 0.1,
        // 0.2 and so on, so the first widget overlaps the last 0.1 s of the button.
        sequence.Append(m_buttonRect.DOAnchorPosX(m_outPosX, 0.2f).SetEase(Ease.InBack, 1.15f));

        float delay = 0f;

        int count = 0;

        foreach (CharacterSelectionWidget widget in m_widgets.Values)
        {
            // The alternation matches CreateWidget: even positions leave toward -m_outPosY and odd
            // ones toward +m_outPosY.
            bool isEven = count % 2 == 0;
            sequence.Insert(delay + 0.1f, widget.Hide(!isEven, 0.2f));
            delay += 0.1f;
            count++;
        }

        return sequence;
    }

    /// <summary>
    /// show the menu instantly
    /// </summary>
    protected override void ShowInstantlyInternal()
    {
        foreach (CharacterSelectionWidget widget in m_widgets.Values)
        {
            widget.ShowInstantly();
        }
    }

    /// <summary>
    /// hide the menu instantly
    /// </summary>
    protected override void HideInstantlyInternal()
    {
        int count = 0;

        foreach (CharacterSelectionWidget widget in m_widgets.Values)
        {
            bool isEven = count % 2 == 0;
            widget.HideInstantly(!isEven);
            count++;
        }
    }
}
