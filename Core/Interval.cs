/*
 * Measures a span of length seconds from the Time.time value stored in timer. Boom restarts the
 * span once it has passed and reports whether it did. Reset sets timer to float.MinValue so the
 * span counts as long over. Conversion to bool is true when the span is over or when length is not
 * positive.
 */
using UnityEngine;

namespace Core
{
	[System.Serializable]
	public class Interval
	{
		public float length;
		[System.NonSerialized]
		public float timer;
		public event System.Action<Interval> OnStart;

		public Interval() : this(0f)
		{
		}

		public Interval(float time)
		{
			Reset(time);
		}

		public float left => length * (1 - percent);

		public float percent
		{
			get
			{
				// Clamped to 0..1: with length 2 and 0.5 seconds elapsed, this gives 0.25.
				float sub = Time.time - timer;

				if (sub < 0f) return 0f;
				if (sub > length) return 1f;
				return sub / length;
			}
			set
			{
				if (value < 0 || value > 1f) return;
				// Values outside 0..1 are ignored; otherwise timer moves back so that the elapsed
				// time equals value times length.
				timer = Time.time - value * length;
			}
		}

		public bool outside => Time.time - timer > length;

		public bool inside => Time.time - timer <= length;

		public void Start(float time)
		{
			length = time;
			timer = Time.time;
			OnStart?.Invoke(this);
		}

		public void Start()
		{
			timer = Time.time;
			OnStart?.Invoke(this);
		}

		public bool Boom()
		{
			float time = Time.time;
			bool b = time - timer > length;
			if (b)
			{
				timer = time;
			}

			return b;
		}

		public void Reset()
		{
			// float.MinValue makes Time.time - timer huge, so outside and Boom are true right
			// away.
			timer = float.MinValue;
		}

		public void Reset(float time)
		{
			Reset();
            length = time;
		}

		public static implicit operator bool (Interval c) => c.length <= 0 || c.outside;
	}
}
