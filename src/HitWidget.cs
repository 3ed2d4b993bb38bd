/*
 * A floating damage number that appears at a hit point, turns to match the local player's facing,
 * scales with distance to that player, rises and fades, then returns itself to the pool it came
 * from. Init picks styling per damage type from a serialized list. That list is turned into a
 * dictionary on first use, and types not listed fall back to default data.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class HitWidget : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_label = default;
    [SerializeField] private CanvasGroup m_group = default;
    [SerializeField] private UnityEngine.UI.Image m_image = default;

    [Space]
    [SerializeField] private float m_height = default;
    [SerializeField] private float m_time = default;
    
    [Space]
    [SerializeField] private float m_minSize = default;
    [SerializeField] private float m_maxSize = default;
    
    [Space]
    [SerializeField] private float m_minDistance = default;
    [SerializeField] private float m_maxDistance = default;

    [Space]
    [SerializeField] private HitWidgetData m_defaultData = default;
    [SerializeField] private List<PairDamageTypeHitWidgetData> m_data = default;
    
    private Dictionary<eDamageType, HitWidgetData> m_dataDictionary = default;

    private Sequence m_showSequence;
    private float m_scaleMultiplier = default;

    private void Update()
    {
        if (GameManager.Instance.LocalPlayer == null) {
            return;
        }
        
        var player = GameManager.Instance.LocalPlayer.transform;
        // Aims the widget's forward along the player's forward instead of pointing it at the
        // player.
        transform.LookAt(player.forward + transform.position, Vector3.up);

        var interval = m_maxDistance - m_minDistance;
        // Distance is clamped into 0..interval and then normalized. With min 5, max 25 and a
        // distance of 15, t is 10 and 10/20 = 0.5, so the scale is halfway between min and max
        // size, times the type multiplier.
        var t = Mathf.Clamp(Vector3.Distance(player.position, transform.position) - m_minDistance, 0, interval);
        transform.localScale = Vector3.one * Mathf.Lerp(m_minSize, m_maxSize, t / interval) * m_scaleMultiplier;
    }

    public void Init(float damage, eDamageType damageType, InternalPool<HitWidget> pool) {
        if (m_dataDictionary == null) {
            // Built once and reused, since a pooled widget gets Init many times.
            m_dataDictionary = m_data.ToDictionary();
        }
        // Unlisted types leave typeData null, and so does a listed type with null data. Both fall
        // back to m_defaultData.
        m_dataDictionary.TryGetValue(damageType, out var typeData);
        if (typeData == null) {
            typeData = m_defaultData;
        }

        m_scaleMultiplier = typeData.scaleMultiplier;

        m_label.color = typeData.textColor;
        m_image.gameObject.SetActive(typeData.showIcon);
        if (typeData.showIcon) {
            m_image.sprite = typeData.iconSprite;
        }
        // Damage is truncated, not rounded, so 12.9 shows as the prefix plus 12.
        m_label.text = typeData.prefix + (int)damage;
        m_group.alpha = 1f;

        m_showSequence?.Kill();
        m_showSequence = DOTween.Sequence();
        // The rise lasts m_time. The fade is inserted at 75% and runs for the last 25%, so both
        // end together: with m_time 1, the fade runs from 0.75 to 1.0.
        m_showSequence.Append(transform.DOMoveY(transform.position.y + m_height, m_time));
        m_showSequence.Insert(m_time * 0.75f, m_group.DOFade(0f, m_time * 0.25f));
        // Despawn happens only on completion. Killing the sequence, as a repeated Init does, skips
        // it.
        m_showSequence.OnComplete(() => {
            pool.Despawn(this);
        });
        m_showSequence.Play();
    }
}

[Serializable]
public class HitWidgetData {
    public Color textColor = default;
    public float scaleMultiplier = default;
    public string prefix = default;

    [Space]
    public bool showIcon = default;
    public Sprite iconSprite = default;
}

[Serializable]
public class PairDamageTypeHitWidgetData {
    public eDamageType type = default;
    public HitWidgetData data = default;
}

public static class PairDamageTypeHitWidgetDataExtensions {
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so each eDamageType may appear only once in the
    /// list.
    /// </summary>
    public static Dictionary<eDamageType, HitWidgetData> ToDictionary(this List<PairDamageTypeHitWidgetData> list) {
        var dictionary = new Dictionary<eDamageType, HitWidgetData>();
        foreach (var pair in list) {
            dictionary.Add(pair.type, pair.data);
        }
        return dictionary;
    }
}
