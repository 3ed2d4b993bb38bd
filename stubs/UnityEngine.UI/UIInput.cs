// Stand-in for the player's hand on the UI, i.e. Unity's EventSystem with its pointer and
// keyboard (not a Unity API): the host's `click`, `type`, `set` and `show` commands and the tests
// go through here. Clicks reach what Unity's event system would reach: starting at the named
// object and going up its parents to the first object with a click handler (an enabled Button,
// which fires onClick, Toggle, which flips, input field or dropdown, or a behaviour with an
// OnPointerClick method wired by the scene, as CharacterSelectionWidget's);
// nothing gets through a CanvasGroup with blocksRaycasts false, and a control is used only when it
// is active, enabled, interactable and under no CanvasGroup with interactable false. Exceptions
// from listeners are logged, as the event system logs them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A label as a player would read it: the object showing it and its text without rich-text tags.</summary>
    public readonly struct VisibleLabel
    {
        public readonly GameObject gameObject;
        public readonly string text;

        public VisibleLabel(GameObject gameObject, string text) { this.gameObject = gameObject; this.text = text; }

        public override string ToString() => $"{UIInput.PathOf(gameObject)}: {text}";
    }

    public static class UIInput
    {
        // ------------------------------------------------------------ finding objects

        /// <summary>Every live scene object named so ("A/B/C" matches by the end of the path).</summary>
        public static List<GameObject> FindAll(string nameOrPath)
        {
            var result = new List<GameObject>();
            if (string.IsNullOrEmpty(nameOrPath)) return result;
            bool isPath = nameOrPath.Contains("/");
            foreach (var go in Engine.SceneObjects())
            {
                if (isPath ? ("/" + PathOf(go)).EndsWith("/" + nameOrPath, StringComparison.Ordinal) : go.name == nameOrPath)
                    result.Add(go);
            }
            return result;
        }

        /// <summary>
        /// The object a player would mean by the name: active before inactive, visible before hidden,
        /// usable before blocked, with a control before without; the first created among equals.
        /// Null when none is named so.
        /// </summary>
        public static GameObject Find(string nameOrPath)
        {
            GameObject best = null;
            int bestScore = -1;
            foreach (var go in FindAll(nameOrPath))
            {
                int score = (go.activeInHierarchy ? 8 : 0) + (IsVisible(go) ? 4 : 0)
                    + (ReceivesPointer(go) && GroupsAllowInteraction(go) ? 2 : 0) + (HasControl(go) ? 1 : 0);
                if (score > bestScore) { best = go; bestScore = score; }
            }
            return best;
        }

        /// <summary>"Root/Child/Leaf" names of the object and its parents.</summary>
        public static string PathOf(GameObject go)
        {
            if (go == null) return "";
            var names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent) names.Add(t.gameObject.name);
            names.Reverse();
            return string.Join("/", names);
        }

        // ------------------------------------------------------------ what can be used

        /// <summary>True when clicks reach the object: it is active and no enabled CanvasGroup on it or above blocks raycasts.</summary>
        public static bool ReceivesPointer(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            foreach (var group in GroupsAbove(go)) if (!group.blocksRaycasts) return false;
            return true;
        }

        /// <summary>True when the control takes input: active, enabled, interactable and under no CanvasGroup with interactable false.</summary>
        public static bool CanInteract(Selectable selectable) =>
            selectable != null && selectable.isActiveAndEnabled && selectable.interactable && GroupsAllowInteraction(selectable.gameObject);

        /// <summary>
        /// True when a player would see the object: active, with every enabled CanvasGroup on it or above
        /// at an alpha above 0 and no disabled Canvas on it or above.
        /// </summary>
        public static bool IsVisible(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (var group in ComponentsOf<CanvasGroup>(t.gameObject)) if (group.enabled && group.alpha <= 0f) return false;
                foreach (var canvas in ComponentsOf<Canvas>(t.gameObject)) if (!canvas.enabled) return false;
            }
            return true;
        }

        // ------------------------------------------------------------ the commands

        /// <summary>Clicks the object as a pointer would; false when nothing took the click.</summary>
        public static bool Click(GameObject go) => Click(go, out _);

        public static bool Click(Component component) => Click(component != null ? component.gameObject : null, out _);

        /// <summary>Clicks the object as a pointer would; on false, reason says why nothing took the click.</summary>
        public static bool Click(GameObject go, out string reason)
        {
            if (!CheckPointer(go, out reason)) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var controls = ComponentsOf<Selectable>(t.gameObject)
                    .Where(c => c.isActiveAndEnabled && (c is Button || c is Toggle || c is TMP_InputField || c is TMP_Dropdown)).ToList();
                var handlers = ComponentsOf<MonoBehaviour>(t.gameObject)
                    .Where(mb => mb.isActiveAndEnabled && !(mb is UIBehaviour) && MonoBehaviour.FindMethod(mb.GetType(), "OnPointerClick") != null).ToList();
                if (controls.Count == 0 && handlers.Count == 0) continue;

                bool handled = handlers.Count > 0;
                foreach (var control in controls)
                {
                    if (!CanInteract(control)) { reason = NotInteractable(control); continue; }
                    handled = true;
                    // A button fires onClick and a toggle flips; an input field or dropdown takes the
                    // click (focus and the open list are not modelled: use Type and Set).
                    if (control is Button button) Guard(() => button.onClick.Invoke());
                    else if (control is Toggle toggle) Guard(() => toggle.isOn = !toggle.isOn);
                }
                foreach (var handler in handlers)
                {
                    if (handler.isActiveAndEnabled) Engine.Send(handler, "OnPointerClick");
                }
                if (handled) reason = null;
                return handled;
            }
            reason = $"'{PathOf(go)}' has nothing to click";
            return false;
        }

        /// <summary>Types the text into the object's input field (replacing what it held).</summary>
        public static bool Type(GameObject go, string text) => Type(go, text, out _);

        public static bool Type(GameObject go, string text, out string reason)
        {
            if (!CheckPointer(go, out reason)) return false;
            var field = ControlOf<TMP_InputField>(go);
            if (field == null) { reason = $"'{PathOf(go)}' has no input field"; return false; }
            if (!CanInteract(field)) { reason = NotInteractable(field); return false; }
            Guard(() => field.text = text ?? "");
            return true;
        }

        /// <summary>
        /// Sets the object's slider (a number), toggle (true/false, on/off, 1/0) or dropdown (an option
        /// index or an option's text) as a player would.
        /// </summary>
        public static bool Set(GameObject go, string value) => Set(go, value, out _);

        public static bool Set(GameObject go, string value, out string reason)
        {
            if (!CheckPointer(go, out reason)) return false;
            value = (value ?? "").Trim();
            Selectable control = (Selectable)ControlOf<Slider>(go) ?? (Selectable)ControlOf<Toggle>(go) ?? ControlOf<TMP_Dropdown>(go);
            if (control == null) { reason = $"'{PathOf(go)}' has no slider, toggle or dropdown"; return false; }
            if (!CanInteract(control)) { reason = NotInteractable(control); return false; }

            switch (control)
            {
                case Slider slider:
                    if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)) { reason = $"'{value}' is not a number"; return false; }
                    Guard(() => slider.value = number);
                    return true;
                case Toggle toggle:
                    bool? on = value.ToLowerInvariant() switch { "true" => true, "on" => true, "1" => true, "false" => false, "off" => false, "0" => false, _ => (bool?)null };
                    if (on == null) { reason = $"'{value}' is not true/false"; return false; }
                    Guard(() => toggle.isOn = on.Value);
                    return true;
                case TMP_Dropdown dropdown:
                    int index = dropdown.options.FindIndex(o => string.Equals(o?.text, value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 && !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index)) index = -1;
                    if (index < 0 || index >= dropdown.options.Count) { reason = $"'{value}' is not an option of '{PathOf(dropdown.gameObject)}'"; return false; }
                    Guard(() => dropdown.value = index);
                    return true;
            }
            return false;
        }

        // ------------------------------------------------------------ reading the screen

        /// <summary>
        /// The labels a player would read, in hierarchy order, under the root or in the whole scene: every
        /// enabled TMP_Text with text and a colour alpha above 0, the text of every input field and the
        /// chosen option of every dropdown, on visible objects (see IsVisible). Rich-text tags are removed.
        /// </summary>
        public static List<VisibleLabel> VisibleLabels(GameObject root = null)
        {
            var result = new List<VisibleLabel>();
            if (root != null)
            {
                Transform parent = root.transform.parent;
                if (parent == null || IsVisible(parent.gameObject)) Collect(root, result);
            }
            else
            {
                foreach (var r in Engine.SceneObjects().Where(g => g.transform.parent == null)) Collect(r, result);
            }
            return result;
        }

        /// <summary>The text without TextMeshPro's rich-text tags.</summary>
        public static string PlainText(string text) => string.IsNullOrEmpty(text) ? "" : s_tags.Replace(text, "");

        private static readonly Regex s_tags = new Regex(@"</?[a-zA-Z#=/][^<>]*>", RegexOptions.Compiled);

        /// <summary>Adds the labels of the object and its children; its parents are visible.</summary>
        private static void Collect(GameObject go, List<VisibleLabel> result)
        {
            if (!go.activeSelf) return;
            foreach (var group in ComponentsOf<CanvasGroup>(go)) if (group.enabled && group.alpha <= 0f) return;
            foreach (var canvas in ComponentsOf<Canvas>(go)) if (!canvas.enabled) return;

            foreach (var component in ComponentsOf<Component>(go))
            {
                string text = null;
                switch (component)
                {
                    case TMP_Text label when label.enabled && label.color.a > 0f: text = label.text; break;
                    case TMP_InputField field when field.enabled: text = field.text; break;
                    case TMP_Dropdown dropdown when dropdown.enabled && dropdown.value >= 0 && dropdown.value < dropdown.options.Count:
                        text = dropdown.options[dropdown.value]?.text; break;
                }
                text = PlainText(text).Trim();
                if (text.Length > 0) result.Add(new VisibleLabel(go, text));
            }
            foreach (Transform child in go.transform) Collect(child.gameObject, result);
        }

        // ------------------------------------------------------------ helpers

        private static bool CheckPointer(GameObject go, out string reason)
        {
            reason = null;
            if (go == null) { reason = "no such object"; return false; }
            if (!go.activeInHierarchy) { reason = $"'{PathOf(go)}' is not active"; return false; }
            if (!ReceivesPointer(go)) { reason = $"'{PathOf(go)}' is under a CanvasGroup that blocks raycasts"; return false; }
            return true;
        }

        private static List<T> ComponentsOf<T>(GameObject go) => go.m_components.Where(c => !c.m_destroyed).OfType<T>().ToList();

        private static IEnumerable<CanvasGroup> GroupsAbove(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (var group in ComponentsOf<CanvasGroup>(t.gameObject))
                    if (group.enabled) yield return group;
        }

        private static bool GroupsAllowInteraction(GameObject go) => GroupsAbove(go).All(g => g.interactable);

        private static string NotInteractable(Selectable control) =>
            !control.isActiveAndEnabled ? $"'{PathOf(control.gameObject)}' is disabled"
            : !control.interactable ? $"'{PathOf(control.gameObject)}' is not interactable"
            : $"a CanvasGroup above '{PathOf(control.gameObject)}' is not interactable";

        private static bool HasControl(GameObject go) =>
            go.GetComponent<Selectable>() != null
            || ComponentsOf<MonoBehaviour>(go).Any(mb => !(mb is UIBehaviour) && MonoBehaviour.FindMethod(mb.GetType(), "OnPointerClick") != null);

        /// <summary>The control on the object or, as a pointer on one of its parts would reach it, on a parent.</summary>
        private static T ControlOf<T>(GameObject go) where T : Selectable
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var control = t.gameObject.GetComponent<T>();
                if (control != null) return control;
            }
            return null;
        }

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
