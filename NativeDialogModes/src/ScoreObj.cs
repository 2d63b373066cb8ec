/*
 * Shows a floating "+score" label that tweens 100 units up from where it spawned, then destroys
 * itself; a zero score is destroyed at once.
 */
using UnityEngine;

public class ScoreObj : MonoBehaviour
{
    public UILabel dScore;
    public TweenPosition tw;

    void ShowScore (int score)
    {
        if (score == 0)
        {
            Destroy(gameObject);
        }
        else
        {
            dScore.text = "+" + score;
            tw.from = transform.localPosition;
            tw.to = new Vector3(tw.from.x, tw.from.y + 100);
            tw.enabled = true;
        }
    }

    public void DoneTween ()
    {
        Destroy (gameObject);
    }

}
