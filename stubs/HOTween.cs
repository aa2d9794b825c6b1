// Stand-in for HOTween (Holoville.HOTween), a tween plug-in. It is not the real plug-in: only the
// members this code calls. A tween really moves a Vector3 or Color property over game time.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType { Linear }

	public class TweenParms
	{
		internal string property;
		internal object end;

		public TweenParms Prop(string property, object end)
		{
			this.property = property;
			this.end = end;
			return this;
		}

		// Linear is the one ease there is, and every tween moves linearly.
		public TweenParms Ease(EaseType ease)
		{
			return this;
		}
	}

	public class Tweener
	{
		private object target;
		private TweenParms parms;
		private object start;
		internal float duration;
		internal float startTime;
		internal bool inSequence;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
		}

		// Sets the property to where it stands after the elapsed time; the start is read the first time.
		internal void Apply(float elapsed)
		{
			PropertyInfo p = target.GetType().GetProperty(parms.property);
			FieldInfo f = target.GetType().GetField(parms.property);
			if(start == null)
				start = p != null ? p.GetValue(target) : f.GetValue(target);
			float t = System.Math.Min(1f, elapsed / duration);
			object value = parms.end is Color ? (object)Color.Lerp((Color)start, (Color)parms.end, t) : Vector3.Lerp((Vector3)start, (Vector3)parms.end, t);
			if(p != null)
				p.SetValue(target, value);
			else
				f.SetValue(target, value);
		}

		// A tween put in a sequence is played by the sequence instead.
		internal IEnumerator CoPlay()
		{
			for(float elapsed = 0f; elapsed < duration; )
			{
				yield return null;
				if(inSequence)
					yield break;
				elapsed += Time.deltaTime;
				Apply(elapsed);
			}
		}
	}

	public static class HOTween
	{
		public static Tweener To(object target, float duration, TweenParms parms)
		{
			Tweener tween = new Tweener(target, duration, parms);
			new Engine.Routine(null, tween.CoPlay());
			return tween;
		}
	}

	public class SequenceParms
	{
		internal int loops = 1;

		// -1 loops forever.
		public SequenceParms Loops(int loops)
		{
			this.loops = loops;
			return this;
		}
	}

	public class Sequence
	{
		private List<Tweener> tweens = new List<Tweener>();
		private int loops;
		private float duration;
		private bool killed;

		public Sequence(SequenceParms parms)
		{
			loops = parms.loops;
		}

		public void Insert(float time, Tweener tween)
		{
			tween.inSequence = true;
			tween.startTime = time;
			tweens.Add(tween);
			duration = System.Math.Max(duration, time + tween.duration);
		}

		public void Append(Tweener tween)
		{
			Insert(duration, tween);
		}

		public void Play()
		{
			new Engine.Routine(null, CoPlay());
		}

		public void Kill()
		{
			killed = true;
		}

		private IEnumerator CoPlay()
		{
			for(int loop = 0; loops < 0 || loop < loops; loop++)
			{
				for(float elapsed = 0f; elapsed < duration; )
				{
					yield return null;
					if(killed)
						yield break;
					elapsed += Time.deltaTime;
					foreach(Tweener tween in tweens)
					{
						if(elapsed >= tween.startTime)
							tween.Apply(elapsed - tween.startTime);
					}
				}
			}
		}
	}
}
