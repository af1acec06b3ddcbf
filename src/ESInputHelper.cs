using UnityEngine;

public class ESInputHelper : MonoBehaviour {

    public static ESInputHelper Instance;
    [HideInInspector]public bool isButtonDown;
    [HideInInspector]public bool isButtonUp;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// LateUpdate clears the flags, so they hold only during the frame of the press or release.
    /// </summary>
    void LateUpdate()
    {
        isButtonDown = isButtonUp = false;
    }

    void Update()
    {
        if (Input.GetButtonDown("Fire1") || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
        {
            isButtonDown = true;
        }

        if (Input.GetButtonUp("Fire1") || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
        {
            isButtonUp = true;
        }
    }

}
