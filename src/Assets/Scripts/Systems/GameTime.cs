/*
 * Keeps the game clock in Game.State.Time as hours since the start. Each day is split into four
 * six-hour periods starting at 04:00: morning 4 to 10, day 10 to 16, evening 16 to 22 and night 22
 * to 4. Update advances the clock by one game hour per real minute unless the timestop token is
 * set or movement is disabled. It also mirrors the current period into the four period tokens. The
 * jump methods only move time forward.
 */
using System.Collections;
using UnityEngine;

namespace Melnelin
{
	public class GameTime : MonoBehaviour
	{
		public enum Period
		{
			MORNING,
			DAY,
			EVENING,
			NIGHT
		}

		private float m_DefaultSpeed = 1f / 60f;

		/// <summary>
		/// Starting at DAY means the tokens are first written only when the period differs from
		/// DAY.
		/// </summary>
		private Period _lastTokenPeriod = Period.DAY;

		private float _lastCrashReportGameTimeUpdate;

		public float scale { get; set; }

		public void jumpToHours(float targetHours)
		{
			// Time 50.5 gives a day start of 48 and hours 2.5. A target of 8 lands at 56, while a
			// target of 1 has already passed and rolls to 73.
			float dayStart = Mathf.FloorToInt(time / 24f) * 24f;
			if (targetHours < hours)
			{
				SetTime(dayStart + 24f + targetHours);
			}
			else
			{
				SetTime(dayStart + targetHours);
			}
		}

		public void jumpToHours(float targetHours, float delay = 0f, bool instant = false)
		{
			StartCoroutine(jumpDelayed(delegate
			{
				jumpToHours(targetHours);
				if (instant)
				{
					Game.CurrentRoom.Daylight.FinishTransition();
				}
			}, delay));
		}

		public void addTime(float hours)
		{
			SetTime(time + hours);
		}

		public void jumpToPeriod(Period targetPeriod, float delay = 0f, bool instant = false)
		{
			StartCoroutine(jumpDelayed(delegate
			{
				jumpToPeriod(targetPeriod);
				if (instant)
				{
					Game.CurrentRoom.Daylight.FinishTransition();
				}
			}, delay));
		}

		private IEnumerator jumpDelayed(System.Action action, float delay = 0f)
		{
			yield return new WaitForSeconds(delay);
			action();
		}

		public void jumpToPeriod(Period targetPeriod)
		{
			float dayStart = Mathf.FloorToInt(time / 24f) * 24f;
			Period period = currentPeriod;
			// A period starts at 4 + index × 6 hours, so NIGHT starts at 22. If today's start has
			// already passed, the jump goes to tomorrow's, so jumping to the current period moves
			// ahead a full day.
			if (dayStart + 4f + (float)targetPeriod * 6f <= time)
			{
				SetTime(dayStart + 24f + 4f + (float)targetPeriod * 6f);
			}
			else
			{
				SetTime(dayStart + 4f + (float)targetPeriod * 6f);
			}
		}

		private void Update()
		{
			float speed = m_DefaultSpeed;
			if (Game.State.HasToken("timestop") || !Game.Player.ControlsMovementEnabled)
			{
				speed = 0f;
			}
			SetTime(time + Time.deltaTime * speed);
			Period period = currentPeriod;
			if (_lastTokenPeriod != period)
			{
				_lastTokenPeriod = period;
				Game.State.SetToken("morning", (period == Period.MORNING) ? "1" : null);
				Game.State.SetToken("day", (period == Period.DAY) ? "1" : null);
				Game.State.SetToken("evening", (period == Period.EVENING) ? "1" : null);
				Game.State.SetToken("night", (period == Period.NIGHT) ? "1" : null);
			}
			if (Time.time - _lastCrashReportGameTimeUpdate > 3f)
			{
				_lastCrashReportGameTimeUpdate = Time.time;
				Game.SetCrashReportTimes(time / 24f, Game.State.Playtime);
			}
		}

		public float time
		{
			get
			{
				return Game.State.Time;
			}
			set
			{
				Game.State.Time = value;
			}
		}

		public float hours => Utils.Wrap(time, 0f, 24f);

		public void SetTime(float time)
		{
			this.time = time;
		}

		public Period GetPeriodFromTime(float time)
		{
			// Adding 20 hours keeps the value positive: 02:00 gives floor(22/6) = 3, which is
			// NIGHT, and 10:00 gives 5 % 4 = 1, which is DAY.
			return (Period)(Mathf.FloorToInt((time + 24f - 4f) / 6f) % 4);
		}

		public Period currentPeriod => GetPeriodFromTime(hours);

		public string currentPeriodString => T.Fn("fn_time_" + currentPeriod.ToString().ToLowerInvariant());

		/// <summary>
		/// This is a fractional period index counted from 04:00, so 13:00 gives 1.5.
		/// </summary>
		public float CurrentPeriodFloat => Mathf.Repeat(hours - 4f, 24f) / 6f;

		public int Day => Mathf.FloorToInt(time / 24f);

		public string GetTimeFormatted()
		{
			int hour = Mathf.FloorToInt(hours);
			hour = Mathf.Clamp(hour, 0, 23);
			int minute = Mathf.FloorToInt((hours - Mathf.FloorToInt(hours)) * 60f);
			minute = Mathf.Clamp(minute, 0, 59);
			return $"{hour.ToString().PadLeft(2, '0')}:{minute.ToString().PadLeft(2, '0')}";
		}
	}
}
