// Stand-in scene-data setup for the UI stand-ins (not a Unity API): tells SceneData which concrete
// UI component to create for an unset field of an abstract UI type, as soon as the stand-in
// library loads.
using System.Runtime.CompilerServices;
using TMPro;

namespace UnityEngine.UI
{
    internal static class UIRegistration
    {
#pragma warning disable CA2255 // a module initializer in a library is intended here
        [ModuleInitializer]
        internal static void Register()
        {
            SceneData.SetConcrete(typeof(Graphic), typeof(Image));
            SceneData.SetConcrete(typeof(TMP_Text), typeof(TextMeshProUGUI));
            SceneData.SetConcrete(typeof(LayoutGroup), typeof(HorizontalLayoutGroup));
        }
#pragma warning restore CA2255
    }
}
