using UnityEngine;
using UnityEngine.UI;


public class UIImageByPlatform : MonoBehaviour {

    public Sprite iOS_img;
    public Sprite android_img;

	// Use this for initialization
	void Start () {
        Image img = transform.GetComponent<Image>();
        #if UNITY_ANDROID
            img.sprite = android_img; 
        #endif
    }
}
