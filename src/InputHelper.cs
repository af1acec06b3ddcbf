/*
 * Reads Unity's per-frame input state to find which device gave a confirm action, then to test
 * only that device. DetectInputType returns the first matching source in the current frame. Its
 * result can be passed to CheckInputByType, which tests the same key, button or touch phase for
 * that source. Both read state that Unity resets every frame, so a result holds only for the frame
 * in which it was read.
 */
using UnityEngine;

public class InputHelper : MonoBehaviour
{

    public enum InputTypes
    {
        Default, TouchInput, MouseInput, KeyboardInput, Joystick1Input, Joystick2Input, Joystick3Input, Joystick4Input, Unknown
    }


    /// <summary>
    /// Checks sources in a fixed order and returns the first hit, so a frame with both a touch end
    /// and a Space press yields TouchInput. Touch and mouse count on release; keys and joystick
    /// buttons count on press.
    /// </summary>
    public static InputTypes DetectInputType()
    {
        if (Input.touchCount > 0)
        {
            // Only the first touch is read.
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                return InputTypes.TouchInput;
            }
        }

        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            return InputTypes.MouseInput;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            return InputTypes.KeyboardInput;
        }

        if (Input.GetKeyDown(KeyCode.Joystick1Button0))
        {
            return InputTypes.Joystick1Input;
        }

        if (Input.GetKeyDown(KeyCode.Joystick2Button0))
        {
            return InputTypes.Joystick2Input;
        }

        if (Input.GetKeyDown(KeyCode.Joystick3Button0))
        {
            return InputTypes.Joystick3Input;
        }

        if (Input.GetKeyDown(KeyCode.Joystick4Button0))
        {
            return InputTypes.Joystick4Input;
        }

        return InputTypes.Unknown;
    }

    public static bool CheckInputByType(InputTypes inputType = InputTypes.Unknown)
    {
        // Unknown, which is also the default argument, gives false here.
        if (inputType == InputTypes.Unknown)
        {
            return false;
        }

        switch (inputType)
        {
            case InputTypes.Default:
                // Default accepts Fire1 or the first touch beginning, so it fires on press, unlike
                // the touch and mouse cases.
                if (Input.GetButtonDown("Fire1") || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case InputTypes.TouchInput:
                // As in detection, a touch counts on the frame the finger lifts, so one tap
                // confirms once.
                if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case InputTypes.MouseInput:
                // As in detection, the release counts, so one click confirms once.
                if (Input.GetKeyUp(KeyCode.Mouse0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            // The keyboard and joystick cases mirror DetectInputType: Space, or button 0 of that
            // joystick, on the frame it goes down.
            case InputTypes.KeyboardInput:
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case InputTypes.Joystick1Input:
                if (Input.GetKeyDown(KeyCode.Joystick1Button0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case InputTypes.Joystick2Input:
                if (Input.GetKeyDown(KeyCode.Joystick2Button0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case InputTypes.Joystick3Input:
                if (Input.GetKeyDown(KeyCode.Joystick3Button0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case InputTypes.Joystick4Input:
                if (Input.GetKeyDown(KeyCode.Joystick4Button0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case InputTypes.Unknown:
                return true;
            default:
                return false;
        }
    }
}
