/*
 * Fades the camera's colour grade over time: applyColorGrading records the current grade as the
 * start and the config's data as the target, then each Update steps Current between them by
 * elapsed time over duration, and FinishTransition jumps straight to the target.
 */
using UnityEngine;

namespace Melnelin
{
	/// <summary>The camera's colour grade: blends from the current grade to the one applied, over the given time.</summary>
	public class ColorGradingEffect : MonoBehaviour
	{
		public ColorGradeConfig.Data Current = new ColorGradeConfig.Data();

		private ColorGradeConfig.Data _from;
		private ColorGradeConfig.Data _to;
		private float _duration;
		private float _time;

		public void applyColorGrading(ColorGradeConfig config, float duration)
		{
			// Blending a grade with itself at zero yields a fresh Data with the same values, so
			// later replacements of Current leave this start point unchanged.
			_from = Blend(Current, Current, 0f);
			_to = config.GetData();
			_duration = duration;
			_time = 0f;
			// A zero or negative duration finishes at once, which also keeps Update from dividing
			// by zero.
			if (duration <= 0f)
				FinishTransition();
		}

		public void FinishTransition()
		{
			if (_to == null)
				return;
			_time = _duration;
			Current = Blend(_to, _to, 0f);
		}

		private void Update()
		{
			if (_to == null || _time >= _duration)
				return;
			_time += Time.deltaTime;
			// Color.Lerp and Vector2.Lerp clamp t to 0..1, so a last frame that overshoots the
			// duration lands exactly on the target.
			Current = Blend(_from, _to, _time / _duration);
		}

		private static ColorGradeConfig.Data Blend(ColorGradeConfig.Data a, ColorGradeConfig.Data b, float t)
		{
			return new ColorGradeConfig.Data
			{
				_Shadows = Color.Lerp(a._Shadows, b._Shadows, t),
				_Midtones = Color.Lerp(a._Midtones, b._Midtones, t),
				_Hilights = Color.Lerp(a._Hilights, b._Hilights, t),
				_OutputLimits = Vector2.Lerp(a._OutputLimits, b._OutputLimits, t)
			};
		}
	}
}
