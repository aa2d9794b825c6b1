// Stand-in for 2D Toolkit (tk2d), a paid engine plug-in. It is not the real plug-in: only the
// members this code calls, doing their work plainly.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public string spriteName;
	public Color color = new Color(1f, 1f, 1f, 1f);
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text;
}

// The scene sets the target object and the method; a click sends that message with the item.
public class tk2dUIItem : MonoBehaviour
{
	public GameObject target;
	public string method;

	public void Click()
	{
		target.SendMessage(method, this, SendMessageOptions.RequireReceiver);
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public GameObject contentContainer;
	public float ContentLength;
	public float VisibleAreaLength;
	private float value;

	// Setting it moves the content's local y to Value x (ContentLength - VisibleAreaLength).
	public float Value
	{
		get { return value; }
		set
		{
			this.value = value;
			Vector3 pos = contentContainer.transform.localPosition;
			pos.y = value * (ContentLength - VisibleAreaLength);
			contentContainer.transform.localPosition = pos;
		}
	}
}
