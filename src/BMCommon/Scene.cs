using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BMCommon
{
	public interface IHandlerBase
	{
		void DoDataExchange();
	}

	public interface IGameScene
	{
		void OnEnterScene(object param);
		void OnLeaveScene();
	}

	// Changes unity scenes behind the loading screen, and keeps the overlays and popups over them.
	public class Scene : MonoBehaviour
	{
		public class Popup
		{
			public string name;
			public object param;
			public System.Action<object> callback;
		}

		public const float SceneChangeTime = 1f;
		// The open popups, the top one last.
		public static List<Popup> popups = new List<Popup>();
		private static Queue<Popup> queue = new Queue<Popup>();
		private static List<GameObject> overlays = new List<GameObject>();
		private static GameObject current;
		private static GameObject loading;
		internal static Scene instance;

		#region [Unity Scene..]
		public static void ChangeUnityScene(string unityScene, string handlerName, object param, string loadingScene)
		{
			if(instance == null)
			{
				GameObject go = new GameObject("Scene");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Scene>();
			}
			IGameScene leaving = current == null ? null : current.GetComponent<IGameScene>();
			if(leaving != null)
				leaving.OnLeaveScene();
			popups.Clear();
			queue.Clear();
			// The loading scene's object keeps itself, so it is loaded once and shown again after.
			if(loading == null)
			{
				Application.LoadLevel(loadingScene);
				loading = GameObject.Find(loadingScene);
			}
			else
			{
				loading.SetActive(true);
			}
			Application.LoadLevel(unityScene);
			overlays.Clear();
			current = GameObject.Find(handlerName);
			IGameScene entering = current == null ? null : current.GetComponent<IGameScene>();
			if(entering != null)
			{
				current.GetComponent<IHandlerBase>().DoDataExchange();
				entering.OnEnterScene(param);
			}
			loading.SetActive(false);
		}

		// Escape with no popup open goes to the current scene.
		private void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape) && popups.Count == 0 && current != null)
				current.SendMessage("OnEscape", null, SendMessageOptions.DontRequireReceiver);
		}
		#endregion

		#region [Popup..]
		// Popups are prefabs outside this code: a popup is kept by its name, param and callback.
		public static void ShowPopup(string name, object param, System.Action<object> callback)
		{
			Open(new Popup { name = name, param = param, callback = callback });
		}

		public static void QueuePopup(string name, object param, System.Action<object> callback)
		{
			Popup popup = new Popup { name = name, param = param, callback = callback };
			if(popups.Count == 0)
				Open(popup);
			else
				queue.Enqueue(popup);
		}

		// What a popup calls when its buttons close it.
		public static void ClosePopup(object result)
		{
			Popup popup = popups[popups.Count - 1];
			popups.RemoveAt(popups.Count - 1);
			if(popup.callback != null)
				popup.callback(result);
			if(popups.Count == 0 && queue.Count > 0)
				Open(queue.Dequeue());
		}

		private static void Open(Popup popup)
		{
			popups.Add(popup);
			Debug.Log("popup " + popup.name + " opened");
		}
		#endregion

		#region [Overlay..]
		public static void ShowOverlay(string name, object param)
		{
			GameObject overlay = (GameObject)Instantiate(Resources.Load(name));
			overlay.name = name;
			overlays.Add(overlay);
		}

		public static void CloseOverlay(string name)
		{
			GameObject overlay = overlays.Find(o => o.name == name);
			if(overlay != null)
			{
				overlays.Remove(overlay);
				Destroy(overlay);
			}
		}

		// Sends to the open overlay or scene object that has a T.
		public static void SendMessage<T>(string method, object value, SendMessageOptions options)
		{
			List<GameObject> targets = new List<GameObject>(overlays);
			targets.Add(current);
			GameObject target = targets.Find(o => o != null && o.GetComponent<T>() != null);
			if(target != null)
				target.SendMessage(method, value, options);
			else if(options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		#endregion
	}

	public static class SceneTransition
	{
		// The action runs halfway through the transition, when the screen is covered.
		public static void SceneAnimation(System.Action action)
		{
			Scene.instance.StartCoroutine(CoAnimation(action));
		}

		private static IEnumerator CoAnimation(System.Action action)
		{
			yield return new WaitForSeconds(Scene.SceneChangeTime / 2f);
			action();
		}
	}
}
