/*
 * Tests how a MessagePopup and a ConnectingPopup show and hide through UISystem's menu stack,
 * stepping time with Engine.Run and checking visibility, interactability, the scale tween and
 * which menu is on top. BuildPopup resets the world and creates UISystem and both popups inside
 * Engine.Build, setting private fields by name through Set. The tests read these objects back
 * through their Instance properties. Each test drives show and hide, then checks the popup's state
 * at fixed time steps.
 */
using UnityEngine;
using Xunit;

namespace GunGodz.Tests
{
    public class MenuTests
    {
        private static MessagePopup BuildPopup()
        {
            TestWorld.Fresh();
            MessagePopup popup = null;
            Engine.Build(() =>
            {
                new GameObject("UISystem").AddComponent<UISystem>();
                // m_closeWithBackButton is what lets the Escape tap in the first test close the
                // popup and finish its wait task.
                popup = new GameObject("MessagePopup").AddComponent<MessagePopup>()
                    .Set("m_initOnAwake", true).Set("m_closeWithBackButton", true);
                new GameObject("ConnectingPopup").AddComponent<ConnectingPopup>().Set("m_initOnAwake", true);
            });
            return popup;
        }

        [Fact]
        public void PopupShowsAndHidesThroughTheMenuStackWithItsTween()
        {
            var popup = BuildPopup();
            var parent = (CanvasGroup)popup.Get("m_parent");
            var content = (RectTransform)popup.Get("m_content");
            Assert.Same(popup, MessagePopup.Instance);
            Assert.False(parent.gameObject.activeSelf);

            // ShowAndWait returns a task that stays incomplete until the popup closes; the key
            // UI_VICTORY in table UI must resolve to "Victory!".
            var wait = popup.ShowAndWait("UI_VICTORY", "UI");
            // At 0.25 s the show tween is partway through: scale is between 0.05 and 1.2, which
            // allows for overshoot, and the popup is still not interactable.
            Engine.Run(0.25f);
            Assert.True(parent.gameObject.activeSelf);
            Assert.True(popup.IsTransitioning);
            Assert.False(popup.IsInteractable);
            Assert.InRange(content.localScale.x, 0.05f, 1.2f);
            Assert.Same(popup, UISystem.Instance.MenuOnTop);
            Assert.Equal("Victory!", ((TMPro.TMP_Text)popup.Get("m_label")).text);

            // After 0.6 s in total the tween has settled at scale 1 and the canvas group takes
            // input, but the wait task is still pending.
            Engine.Run(0.35f);
            Assert.True(popup.IsInteractable);
            Assert.Equal(1f, content.localScale.x, 3);
            Assert.True(parent.interactable);
            Assert.False(wait.IsCompleted);

            // Escape closes the popup, and 0.8 s covers the hide tween down to scale 0, after
            // which the stack is empty.
            Input.Tap(KeyCode.Escape);
            Engine.Run(0.8f);
            Assert.True(wait.IsCompleted);
            Assert.False(parent.gameObject.activeSelf);
            Assert.Equal(0f, content.localScale.x, 3);
            Assert.Null(UISystem.Instance.MenuOnTop);
        }

        [Fact]
        public void PopupOpensAndClosesWhileGameTimeIsStopped()
        {
            var popup = BuildPopup();
            var parent = (CanvasGroup)popup.Get("m_parent");
            // With game time stopped, the popup's show and hide are still expected to complete
            // within one second of engine time.
            Time.timeScale = 0f;

            var show = popup.Show();
            Engine.Run(1f);
            Assert.True(show.IsCompleted);
            Assert.True(popup.IsInteractable);
            var hide = popup.Hide();
            Engine.Run(1f);
            Assert.True(hide.IsCompleted);
            Assert.False(popup.IsVisible);
            Assert.False(parent.gameObject.activeSelf);
        }

        [Fact]
        public void OnlyTheTopMenuLeavesTheStack()
        {
            var popup = BuildPopup();
            var other = ConnectingPopup.Instance;

            popup.ShowInstantly();
            // Adding a menu that ShowInstantly already pushed returns false.
            Assert.False(UISystem.Instance.AddMenuToStack(popup));
            other.ShowInstantly();

            // A menu that is not on top can't be removed, and a covered menu stays
            // non-interactable.
            Assert.False(UISystem.Instance.RemoveMenuFromStack(popup));
            Assert.Same(other, UISystem.Instance.MenuOnTop);
            Assert.False(popup.IsInteractable);

            // Hiding the top menu puts the popup back on top and makes it interactable again.
            other.HideInstantly();
            Assert.Same(popup, UISystem.Instance.MenuOnTop);
            Assert.True(popup.IsInteractable);
        }
    }
}
