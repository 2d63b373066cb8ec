using UnityEngine;

public class ChievoObj : MonoBehaviour
{
    // Its own name field, so the caption keeps the achievement's name after the object is renamed.
    public new string name;
    public string description;
    public int percent;

    public UILabel labelName;
    public UILabel labelDescription;
    public UILabel labelPercent;

    public void DispInfos()
    {
        this.labelName.text = this.name;
        this.labelDescription.text = this.description;
        this.labelPercent.text = this.percent + "%";
    }
}
