// Stand-in for LeanTween, a tween plug-in. It is not the real plug-in: only the call this code
// makes, scaling an object over game time with the ease it names.
using System.Collections;
using UnityEngine;

public enum LeanTweenType { linear, easeOutBounce }

public static class LeanTween
{
	// The options come in pairs: "ease", then a LeanTweenType.
	public static void scale(GameObject gameObject, Vector3 to, float time, params object[] options)
	{
		LeanTweenType ease = LeanTweenType.linear;
		for(int i = 0; i + 1 < options.Length; i += 2)
		{
			if("ease".Equals(options[i]))
				ease = (LeanTweenType)options[i + 1];
		}
		new Engine.Routine(null, CoScale(gameObject.transform, to, time, ease));
	}

	private static IEnumerator CoScale(Transform target, Vector3 to, float time, LeanTweenType ease)
	{
		Vector3 from = target.localScale;
		for(float elapsed = 0f; elapsed < time; )
		{
			yield return null;
			elapsed += Time.deltaTime;
			float t = System.Math.Min(1f, elapsed / time);
			target.localScale = Vector3.Lerp(from, to, ease == LeanTweenType.easeOutBounce ? Bounce(t) : t);
		}
	}

	// Falls to the end and bounces on it three times, each bounce smaller.
	private static float Bounce(float t)
	{
		float k = 7.5625f;
		if(t < 1f / 2.75f)
			return k * t * t;
		if(t < 2f / 2.75f)
			return k * (t -= 1.5f / 2.75f) * t + 0.75f;
		if(t < 2.5f / 2.75f)
			return k * (t -= 2.25f / 2.75f) * t + 0.9375f;
		return k * (t -= 2.625f / 2.75f) * t + 0.984375f;
	}
}
