/*
 * On start, bounces the object up to double its x and y scale.
 */
using UnityEngine;

public class NoMoreMoves : MonoBehaviour 
{
	void Start()
	{
		// Z is kept: a scale of (1,1,1) targets (2,2,1).
		var targetScale = Vector3.Scale(gameObject.transform.localScale, new Vector3(2, 2, 1));
		LeanTween.scale(gameObject, targetScale, 0.5f, "ease", LeanTweenType.easeOutBounce);
	}
}
