/*
 * Coroutine, run through StartCoroutine, that shows a countdown and then calls the callback with
 * true. For t = 3 it shows 3, 2 and 1 for one second each, shows endText for 0.5 s if given, hides
 * itself, waits another 0.5 s and then calls back.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class UICountDown : MonoBehaviour
{
    public Text textLabel;

    public IEnumerator Coroutine(Action<bool> callback, int t, string endText = "") 
    {
        transform.gameObject.SetActive(true);

        while (t > 0)
        {
            textLabel.text = t.ToString();

            yield return new WaitForSeconds(1);
            t--;
        }

        if (endText != string.Empty) {
            textLabel.text = endText;
            yield return new WaitForSeconds(.5f);
        }

        transform.gameObject.SetActive(false);

        yield return new WaitForSeconds(.5f);

        callback.Invoke(true);
    }
}
