/*
 * Checks small UI helpers: panel hide and show animations, safe-area anchoring, the notification
 * tray, a click-raising button and a URL link, a sprite animator, centring on enable, raw-image
 * cropping and a version label. Each component is created through TestWorld.Build, its private
 * fields are set by name with With, and engine time is advanced by frames or seconds. Screen and
 * Application values are written directly before the component reads them, and the constructor
 * resets that shared world.
 */
using Evritro.UI;
using Temple.GameEvents;
using Temple.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 9: the screen helpers.</summary>
    public class ScreenHelperTests
    {
        public ScreenHelperTests() => TestWorld.Reset();

        [Fact]
        public void UIAnimationsHideSlidesAndFadesThePanelOutThenDeactivatesItAndShowBringsItBackFirstThenTakesInput()
        {
            var panel = TestWorld.Build(() => new GameObject("Panel", typeof(RectTransform)).AddComponent<CanvasGroup>());
            var rect = (RectTransform)panel.transform;

            // HideDown drops input at once. At 0.15 s the panel is half faded and still active; by
            // 0.3 s it is deactivated with alpha 0 and moved 200 units down.
            UIAnimations.HideDown(panel);
            Assert.False(panel.interactable);
            EngineHost.RunSeconds(0.15f);
            Assert.True(panel.gameObject.activeSelf);
            Assert.InRange(panel.alpha, 0.01f, 0.99f);
            EngineHost.RunSeconds(0.15f);
            Assert.False(panel.gameObject.activeSelf);
            Assert.Equal((0f, new Vector2(0, -200)), (panel.alpha, rect.anchoredPosition));

            // Show reactivates the panel first, restores its position and starts from alpha 0
            // without input; input returns only once the fade-in ends 0.3 s later.
            UIAnimations.Show(panel);
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal((0f, Vector2.zero, false), (panel.alpha, rect.anchoredPosition, panel.interactable));
            EngineHost.RunSeconds(0.3f);
            Assert.Equal((1f, true), (panel.alpha, panel.interactable));
        }

        [Fact]
        public void SafeAreaPanelAnchorsToTheSafeAreaAndReappliesItOnlyWhenItChanges()
        {
            Screen.width = 1000;
            Screen.height = 2000;
            // On a 1000 × 2000 screen the safe area 50..950 by 100..1900 maps to anchors 0.05 and
            // 0.95 on both axes.
            Screen.safeArea = new Rect(50, 100, 900, 1800);
            var rect = TestWorld.Build(() => (RectTransform)new GameObject("Panel", typeof(RectTransform)).AddComponent<SafeAreaPanel>().transform);
            Assert.Equal(new Vector2(0.05f, 0.05f), rect.anchorMin);
            Assert.Equal(new Vector2(0.95f, 0.95f), rect.anchorMax);

            // An anchor changed by hand survives the next frame because the safe area has not
            // changed.
            rect.anchorMin = Vector2.zero;
            EngineHost.RunFrames(1);
            Assert.Equal(Vector2.zero, rect.anchorMin);

            // The new area spans 0..1000 by 0..1900, so the anchors become (0, 0) and (1, 0.95).
            Screen.safeArea = new Rect(0, 0, 1000, 1900);
            EngineHost.RunFrames(1);
            Assert.Equal(Vector2.zero, rect.anchorMin);
            Assert.Equal(new Vector2(1f, 0.95f), rect.anchorMax);
        }

        [Fact]
        public void NotificationTraySlidesAndFadesInThenOutAndDropsCallsWhileBusy()
        {
            // A linear easing makes the text's alpha proportional to elapsed time, so 0.5 s into
            // the build-in it reads about 0.5.
            var linear = AnimationCurve.Linear(0, 0, 1, 1);
            var text = TestWorld.Build(() => new GameObject("Text").AddComponent<TextMeshProUGUI>());
            var tray = TestWorld.Build(() => new GameObject("Tray").AddComponent<NotificationTray>()
                .With("_textElement", text).With("_buildInEasing", linear).With("_buildOutEasing", linear));
            tray.Init();
            tray.Reset();
            // Reset parks the text 25 units below its rest position, fully transparent.
            Assert.Equal(new Vector2(0, -25), text.rectTransform.anchoredPosition);
            Assert.Equal(0f, text.color.a);

            tray.Enter();
            EngineHost.RunSeconds(0.5f);
            Assert.InRange(text.color.a, 0.4f, 0.6f);
            // This Exit arrives while Enter still runs and is dropped: 1.1 s after Enter the text
            // is at rest and opaque.
            tray.Exit();
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(Vector2.zero, text.rectTransform.anchoredPosition);
            Assert.Equal(1f, text.color.a, 4);

            // With the tray idle, Exit moves the text 25 units up and fades it out.
            tray.Exit();
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(new Vector2(0, 25), text.rectTransform.anchoredPosition);
            Assert.Equal(0f, text.color.a, 4);

            // Deactivated while it animates, the tray takes the next Enter once active again.
            tray.Enter();
            EngineHost.RunSeconds(0.3f);
            tray.gameObject.SetActive(false);
            EngineHost.RunFrames(1);
            tray.gameObject.SetActive(true);
            tray.Enter();
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(1f, text.color.a, 4);
        }

        [Fact]
        public void RaiseOnClickRaisesOnAClickButNotRightAfterThePressOrWhenDisabledAndTheLinkOpensItsUrl()
        {
            var clicked = ScriptableObject.CreateInstance<GameEvent>();
            var raised = 0;
            clicked.AddAction(clicked, sender => raised++);
            var button = TestWorld.Build(() => new GameObject("Button").AddComponent<RaiseOnClick>().With("_raiseOnClick", clicked));
            var link = TestWorld.Build(() => new GameObject("Link").AddComponent<UIUrlLink>().With("_utl", "https://evritro.example/"));

            // Of the four button clicks, only the one five frames after the press raises the
            // event; the click just after the press and the click while disabled are ignored.
            EngineHost.RunFrames(1);
            button.OnPointerDown(null);
            button.OnPointerClick(null);
            EngineHost.RunFrames(5);
            button.OnPointerClick(null);
            button.enabled = false;
            button.OnPointerClick(null);
            // The link opens the URL held in its _utl field, seen here as an OpenURL log line.
            link.OnPointerClick(null);

            Assert.Equal(1, raised);
            Assert.True(TestWorld.Logged("OpenURL: https://evritro.example/"));
        }

        [Fact]
        public void ImageAnimatorStepsItsSpritesBlankingNullFramesAndRestartsWhenEnabledAgain()
        {
            Sprite a = new Sprite(), b = new Sprite();
            var image = TestWorld.Build(() =>
            {
                var go = new GameObject("Spinner");
                // Frames change every 0.1 s, and the null frame in the middle blanks the image.
                go.AddComponent<ImageAnimator>().With("_sprites", new[] { a, null, b }).With("_frameTime", 0.1f);
                return go.GetComponent<Image>();
            });
            Assert.True(image.enabled);
            Assert.Same(a, image.sprite);

            // At 0.15 s the null frame is current, so the image is disabled; at 0.25 s the third
            // frame shows b.
            EngineHost.RunSeconds(0.15f);
            Assert.False(image.enabled);
            EngineHost.RunSeconds(0.1f);
            Assert.True(image.enabled);
            Assert.Same(b, image.sprite);

            // Deactivating disables the image, and reactivating starts again at the first sprite.
            image.gameObject.SetActive(false);
            Assert.False(image.enabled);
            image.gameObject.SetActive(true);
            Assert.Same(a, image.sprite);
        }

        [Fact]
        public void CenterOnScreenHidesAtAwakeAndRecentresOnEveryEnable()
        {
            // With _disableAtAwake set, the popup deactivates itself as soon as it is built.
            var centred = TestWorld.Build(() => new GameObject("Popup").AddComponent<CenterOnScreen>().With("_disableAtAwake", true));
            Assert.False(centred.gameObject.activeSelf);

            centred.transform.localPosition = new Vector3(3, 4, 5);
            // Each enable moves the popup back to local zero.
            centred.gameObject.SetActive(true);
            Assert.Equal(Vector3.zero, centred.transform.localPosition);
        }

        [Fact]
        public void RawImageClipperCropsTheTextureToTheRectWithoutStretching()
        {
            var image = TestWorld.Build(() =>
            {
                var go = new GameObject("Feed");
                go.AddComponent<RawImageClipper>();
                return go.GetComponent<RawImage>();
            });
            image.rectTransform.sizeDelta = new Vector2(1080, 1920);

            // The rect's aspect is 1080/1920 = 0.5625 and the texture's is 1920/1080 ≈ 1.778. The
            // full height is kept and a width of 0.5625 / 1.778 ≈ 0.316 is shown, centred at x =
            // (1 − 0.316) / 2 ≈ 0.342.
            image.texture = new Texture2D(1920, 1080);
            Assert.Equal(0.342f, image.uvRect.x, 3);
            Assert.Equal(0.316f, image.uvRect.width, 3);
            Assert.Equal(1f, image.uvRect.height);

            // A 1920 × 540 rect has an aspect of about 3.556, twice the texture's. Once the
            // vertices are rebuilt, the full width is kept and half the height is shown, from 0.25
            // to 0.75.
            image.rectTransform.sizeDelta = new Vector2(1920, 540);
            image.SetVerticesDirty();
            Assert.Equal(new Rect(0f, 0.25f, 1f, 0.5f), image.uvRect);
        }

        [Fact]
        public void VersionLabelShowsTheApplicationVersionInItsFormat()
        {
            Application.version = "2.5";
            var label = TestWorld.Build(() =>
            {
                var go = new GameObject("Version");
                go.AddComponent<VersionLabel>().With("_format", "Version {0}");
                return go.AddComponent<TextMeshProUGUI>();
            });

            // The label fills its format with Application.version after a frame, giving "Version
            // 2.5".
            EngineHost.RunFrames(1);
            Assert.Equal("Version 2.5", label.text);
        }
    }
}
