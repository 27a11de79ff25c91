// Stand-in for DOTween's shortcut extensions (Transform, UI module, sprite module): tweens of a
// component's value, with the component as target (DOKill and destroyed-target checks use it).
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		internal static Tweener<float> Float(Object target, Func<float> getter, Action<float> setter, float endValue, float duration)
		{
			return new Tweener<float>(target, getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);
		}

		private static Tweener<Vector3> Vector(Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
		{
			return new Tweener<Vector3>(target, getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);
		}

		private static Tweener<Vector3> Rotate(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
		{
			Tweener<Vector3> t = Vector(target, getter, setter, endValue, duration);
			if (mode == RotateMode.Fast)
				t.m_Shortest = (a, b) => new Vector3(a.x + Mathf.DeltaAngle(a.x, b.x), a.y + Mathf.DeltaAngle(a.y, b.y), a.z + Mathf.DeltaAngle(a.z, b.z));
			return t;
		}

		public static Tweener<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}

		public static Tweener<Vector3> DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener<float> DOScaleY(this Transform target, float endValue, float duration)
		{
			return Float(target, () => target.localScale.y, v =>
			{
				Vector3 s = target.localScale;
				s.y = v;
				target.localScale = s;
			}, endValue, duration);
		}

		/// <summary>
		/// DOTween's DOMove, DOLocalMove, DOLocalMoveX, DOLocalMoveY and DOAnchorPosX take an
		/// optional snapping argument that rounds values to whole numbers. These stubs have no such
		/// argument and never round.
		/// </summary>
		public static Tweener<Vector3> DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.position, v => target.position = v, endValue, duration);
		}

		public static Tweener<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
		}

		public static Tweener<float> DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return Float(target, () => target.localPosition.x, v =>
			{
				Vector3 p = target.localPosition;
				p.x = v;
				target.localPosition = p;
			}, endValue, duration);
		}

		public static Tweener<float> DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return Float(target, () => target.localPosition.y, v =>
			{
				Vector3 p = target.localPosition;
				p.y = v;
				target.localPosition = p;
			}, endValue, duration);
		}

		public static Tweener<Vector3> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, mode);
		}

		public static Tweener<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, mode);
		}

		/// <summary>Kills (completing them first if asked) the tweens whose target is this component.</summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}

	public static class DOTweenModuleUI
	{
		public static Tweener<float> DOFade(this Graphic target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.color.a, a =>
			{
				Color c = target.color;
				c.a = a;
				target.color = c;
			}, endValue, duration);
		}

		public static Tweener<Color> DOColor(this Graphic target, Color endValue, float duration)
		{
			return new Tweener<Color>(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped, (a, b) => a + b);
		}

		public static Tweener<float> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
		}

		public static Tweener<float> DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.anchoredPosition.x, x =>
			{
				Vector2 p = target.anchoredPosition;
				p.x = x;
				target.anchoredPosition = p;
			}, endValue, duration);
		}
	}

	public static class DOTweenModuleSprite
	{
		public static Tweener<float> DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.color.a, a =>
			{
				Color c = target.color;
				c.a = a;
				target.color = c;
			}, endValue, duration);
		}
	}
}
