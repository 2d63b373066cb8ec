/*
 * Shrinks the label's font to 70% once, on first enable, when the screen is under 720 pixels tall.
 */
using UnityEngine;

public class LabelScale : MonoBehaviour
{
    bool fixxed;

    void OnEnable ()
    {
        if (!fixxed)
        {
            if (Screen.height < 720)
            {
                UILabel lb = gameObject.GetComponent<UILabel>();
                lb.fontSize = Mathf.RoundToInt(lb.fontSize * 0.7f);
            }
            fixxed = true;
        }
    }

}
