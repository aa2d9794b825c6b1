using Holoville.HOTween;
using Newtonsoft.Json;
using UnityEngine;

namespace BMCommon
{
	public static class DataContainer<T>
	{
		private static T data;

		// Loaded from Resources/<T's full name> on first use.
		public static T Data
		{
			get
			{
				if(data == null)
					data = JsonConvert.DeserializeObject<T>(((TextAsset)Resources.Load(typeof(T).FullName)).text);
				return data;
			}
		}
	}

	public static class BMSoundHelper
	{
		public static void Play(string name)
		{
			AudioSource.PlayClipAtPoint((AudioClip)Resources.Load("Sounds/" + name), Vector3.zero);
		}
	}

	public static class GameObjectExtension
	{
		// Activates the object and fades its sprite in over the time.
		public static void PopupFadeIn(this GameObject go, float time)
		{
			go.SetActive(true);
			tk2dSprite sprite = go.GetComponent<tk2dSprite>();
			Color color = sprite.color;
			color.a = 0f;
			sprite.color = color;
			color.a = 1f;
			HOTween.To(sprite, time, new TweenParms().Prop("color", color).Ease(EaseType.Linear));
		}
	}
}
