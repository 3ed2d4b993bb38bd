/*
 * Contract for a settings panel that wires up its own control handlers.
 */
using UnityEngine;
public interface ISettingsContent
{
	void SetHandlers();
}
