/*
 * Keeps this object alive across scene loads and shows a random tutorial sprite each time it is
 * enabled.
 */
using UnityEngine;

public class LoadingBySceneHandler : MonoBehaviour {

    public tk2dSprite tutorialImage;

    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    void OnEnable()
    {
        SetTutorialItem();
    }

    void SetTutorialItem()
    {
        // The integer Range excludes its upper bound, so this picks 1 to 5; for example, 3 gives
        // img_how-to-play03.
        int randInt = Random.Range(1, 6);
        string fileName = "img_how-to-play" + randInt.ToString("00");
        tutorialImage.spriteName = fileName;
    }
}
