/*
 * Contract for a menu that sits on a stack, ticks, and handles back.
 */
using UnityEngine;

public interface IMenuStackable
{
	bool IsInteractable { get; }

	void Tick(float deltaTime);
	void OnBackButtonClicked();
}
