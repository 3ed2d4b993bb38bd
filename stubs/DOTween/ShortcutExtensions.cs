// Stand-in for DOTween's shortcut extensions on Transform, Camera, CanvasGroup, Graphic, Image and
// RectTransform: each makes a tween whose target is the component it is called on.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration) =>
            DOTween.Make(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration, Lerp);

        /// <summary>
        /// This stub ignores snapping here and on every other shortcut that takes it. In DOTween,
        /// snapping set to true rounds each interpolated value to a whole number.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.position, v => target.position = v, endValue, duration, Lerp);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration, Lerp);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.localPosition.y, v => { var p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, Lerp);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.localPosition.z, v => { var p = target.localPosition; p.z = v; target.localPosition = p; }, endValue, duration, Lerp);

        /// <summary>
        /// This stub ignores mode. Each Euler axis always turns the shorter way through
        /// Mathf.DeltaAngle, so FastBeyond360 never makes full turns and the axis-add modes do not
        /// add to the current angles as they do in DOTween.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration,
                (a, b, t) => new Vector3(a.x + Mathf.DeltaAngle(a.x, b.x) * t, a.y + Mathf.DeltaAngle(a.y, b.y) * t, a.z + Mathf.DeltaAngle(a.z, b.z) * t));

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            DOTween.Make(target, () => target.localRotation, v => target.localRotation = v, endValue, duration, Slerp);

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            DOTween.Make(target, () => target.rotation, v => target.rotation = v, endValue, duration, Slerp);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, Lerp);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.localScale.x, v => { var s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration, Lerp);

        /// <summary>Normalized linear interpolation along the shorter way.</summary>
        private static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = dot < 0 ? -1f : 1f;
            var q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float m = Mathf.Max(1e-6f, (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w));
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public static class DOTweenModuleUI
    {
        private static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, Lerp);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Make(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration, Lerp);

        public static Tweener DOFade(this Image target, float endValue, float duration) => DOFade((Graphic)target, endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.Make(target, () => target.color, v => target.color = v, endValue, duration, Color.Lerp);

        public static Tweener DOColor(this Image target, Color endValue, float duration) => DOColor((Graphic)target, endValue, duration);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            DOTween.Make(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration, Lerp);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration, Lerp);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration, Lerp);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerp);
    }
}
