using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BMCommon
{
	public static class BMPool
	{
		private static Dictionary<string, List<GameObject>> abandoned = new Dictionary<string, List<GameObject>>();
		private static GameObject root;

		// An abandoned instance of the prefab comes back before a new one is made.
		public static T GetItem<T>(string name, Transform parent)
		{
			List<GameObject> items;
			GameObject item;
			if(abandoned.TryGetValue(name, out items) && items.Count > 0)
			{
				item = items[items.Count - 1];
				items.RemoveAt(items.Count - 1);
			}
			else
			{
				item = (GameObject)Object.Instantiate(Resources.Load(name));
				item.name = name;
			}
			item.transform.parent = parent;
			item.SetActive(true);
			return item.GetComponent<T>();
		}

		// The item is deactivated and kept, across scene loads too.
		public static void Abandon(GameObject item)
		{
			if(root == null)
			{
				root = new GameObject("BMPool");
				Object.DontDestroyOnLoad(root);
			}
			item.SetActive(false);
			item.transform.parent = root.transform;
			if(!abandoned.ContainsKey(item.name))
				abandoned[item.name] = new List<GameObject>();
			abandoned[item.name].Add(item);
		}
	}

	public class ParticlePlayer : MonoBehaviour
	{
		public float duration = 1f;

		// Shows the effect and gives itself back to the pool once it has played.
		public void Play()
		{
			gameObject.SetActive(true);
			StartCoroutine(CoPlay());
		}

		private IEnumerator CoPlay()
		{
			yield return new WaitForSeconds(duration);
			BMPool.Abandon(gameObject);
		}
	}
}
