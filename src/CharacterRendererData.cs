/*
 * Wraps a character's main and outline skinned mesh renderers, built from serialized key and
 * renderer pairs, and switches their visibility, outline colour and a metallic look. The
 * constructor caches each renderer's material once, and later calls write only to those cached
 * materials. Show toggles whole GameObjects, while SetMetallic rewrites shader properties on the
 * main material and skips any the shader lacks.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PairStringCharacterRenderer
{
	public string Key;
	public SkinnedMeshRenderer mainRenderer;
	public SkinnedMeshRenderer outlineRenderer;
}

public static class PairStringCharacterRendererExtensions
{
	public static Dictionary<string, CharacterRendererData> ToDictionary(this List<PairStringCharacterRenderer> pairList)
	{
		Dictionary<string, CharacterRendererData> dict = new Dictionary<string, CharacterRendererData>();
		foreach (var pair in pairList)
		{
			// The constructor reads both renderers' materials, so a pair missing either renderer
			// throws here, as does a duplicate Key.
			dict.Add(pair.Key, new CharacterRendererData(pair.mainRenderer, pair.outlineRenderer));
		}
		return dict;
	}
}

[System.Serializable]
public class CharacterRendererData
{
	public readonly SkinnedMeshRenderer mainRenderer;
	public readonly SkinnedMeshRenderer outlineRenderer;

	protected Material m_outlineMaterial;
	protected Material m_mainMaterial;

	protected readonly Color DEFAULT_OUTLINE_COLOR = Color.black;
	protected readonly Color DEFAULT_SPECULAR_COLOR = Color.black;
	protected readonly Color METALLIC_SPECULAR_COLOR = new Color(0.12f, 0.12f, 0.12f);

	public CharacterRendererData(SkinnedMeshRenderer mainRenderer, SkinnedMeshRenderer outlineRenderer)
	{
		this.mainRenderer = mainRenderer;
		this.outlineRenderer = outlineRenderer;
		// Renderer.material returns an instance owned by this renderer, so colour changes made
		// here affect only this character.
		m_outlineMaterial = outlineRenderer.material;
		m_mainMaterial = mainRenderer.material;
	}

	public void Show(bool show, bool outline)
	{
		Show(show, outline, DEFAULT_OUTLINE_COLOR);
	}

	public void Show(bool show, bool outline, Color outlineColor)
	{
		// Unity compares destroyed objects equal to null, so Show does nothing once either
		// renderer is gone.
		if (mainRenderer == null || outlineRenderer == null)
			return;

		mainRenderer.gameObject.SetActive(show);
		outlineRenderer.gameObject.SetActive(outline);
		m_outlineMaterial.SetColor("_Color", outlineColor);
	}

	public void SetMetallic(bool metallic)
	{
		// Metallic mode tints specular grey (0.12), fully desaturates, raises contrast to 1.05 and
		// adds 0.05 brightness; turning it off restores black, 0, 1 and 0.
		Color specularColor = metallic ? METALLIC_SPECULAR_COLOR : DEFAULT_SPECULAR_COLOR;
		float grayscale = metallic ? 1.0f : 0.0f;
		float contrast = metallic ? 1.05f : 1.0f;
		float brightness = metallic ? 0.05f : 0.0f;

		SetMainColor("_SpecularColor", specularColor);
		SetMainFloat("_Grayscale", grayscale);
		SetMainFloat("_Contrast", contrast);
		SetMainFloat("_Brightness", brightness);
	}

	protected void SetMainColor(string name, Color value)
	{
		if (m_mainMaterial.HasProperty(name))
			m_mainMaterial.SetColor(name, value);
	}

	protected void SetMainFloat(string name, float value)
	{
		if (m_mainMaterial.HasProperty(name))
			m_mainMaterial.SetFloat(name, value);
	}
}
