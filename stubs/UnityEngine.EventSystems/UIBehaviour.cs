// Stand-in for UnityEngine.EventSystems.UIBehaviour: the MonoBehaviour base of the UI components.
// The game's own pointer handlers (CharacterSelectionWidget.OnPointerClick/Enter/Exit) take no
// event data and are wired by the scene, so the stand-in reaches them through UIInput.Click.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }
    }
}
