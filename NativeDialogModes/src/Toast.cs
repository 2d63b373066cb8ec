/*
 * Queues messages and shows each for 3 seconds on one label, fading in at 2 alpha per second up to
 * the label's starting alpha. Shown entries are overwritten with "none" instead of being removed.
 * When none remain, the queue is cleared, the label fades out and is deactivated, and the
 * component disables itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class Toast : MonoBehaviour
{
    public UILabel toastDisp;
    private bool isToasting;
    private float next;
    private float initAlpha;
    List <string> allToast = new List <string> (); 

    void Start ()
    {
        initAlpha = toastDisp.alpha;
        toastDisp.alpha = 0;
        toastDisp.gameObject.SetActive (false);
    }

    public void DisplayToast(string message)
    {
        // The label is reset only when the queue was empty, so a message added during display
        // keeps the current fade.
        if (allToast.Count == 0)
        {
            toastDisp.alpha = 0;
            toastDisp.gameObject.SetActive (true);
        }
        allToast.Add (message);
        isToasting = true;
    }

    void Update ()
    {
        if (isToasting)
        {

            if (toastDisp.alpha < initAlpha)
            {
                toastDisp.alpha += Time.deltaTime * 2;
            }

            if (Time.time > next)
            {
                bool sClear = true;
                for (int ii =0; ii < allToast.Count; ii++)
                {
                    // A message that is literally "none" is treated as already shown.
                    if (allToast[ii] != "none")
                    {
                        toastDisp.text = allToast[ii];
                        allToast[ii] = "none";
                        next = Time.time + 3;
                        sClear = false;
                        break;
                    }
                }
                if (sClear)
                {
                    allToast.Clear();
                    isToasting = false;
                }
            }
        }
        else
        {
            if (toastDisp.alpha > 0)
            {
                toastDisp.alpha -= Time.deltaTime * 4;
            }
            else
            {
                toastDisp.gameObject.SetActive (false);
                enabled = false;
            }
        }
    }

}
