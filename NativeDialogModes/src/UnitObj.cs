/*
 * Drives one numbered board tile. Execute slides it to destination and starts Anim, which after
 * the slide either refreshes the label and colour, plays a score effect, haptic and popup, or
 * shrinks and destroys the tile. It also raises op.tu to the largest value seen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JALMEZA.Gaming.The2048;

public class UnitObj : MonoBehaviour {

	public Operator op;
	public int ID;
	public Color[] allColors;
	public Color[] allColorsB;
	public Color[] allColorsC;
	public Color[] allColorsD;
	public int value;
	public int lastValue;
	public Vector2 destination;
	public UILabel dValue;
	public UISprite bg;
	public AnimationCurve curve;
	public TweenPosition twPos;
	public bool leftForDead = false;
	public bool newValue = true;
	public bool brandNew = true;
	public bool canAnim = true;
	public bool needReApply = true;
	public UITweener twSc;
	public UITweener twRo;
	public int theme;
	public GameObject scorePrefab;
	public GameObject scoreParent;
	
	IEnumerator Start(){			
		// With animation off, scale and rotation tweens stop and, one fixed update later, the
		// transform is reset so no partial tween remains.
		if (!canAnim){
			twSc.enabled = twRo.enabled = false;
			yield return new WaitForFixedUpdate();
			transform.localScale = new Vector3(1,1,1);
			transform.localEulerAngles = Vector3.zero;
		}
	}
	
	public void Execute(int lastDir){
		// Zero marks a tile merged away; its previous number is parsed back from the label.
		if (value == 0){
			lastValue = int.Parse(dValue.text);
			leftForDead = true;
		}else{			
			if (dValue.text != value.ToString()){
				newValue = true;
			}else{
				newValue = false;
			}
			// New tiles show their value at once; others keep the old label until Anim runs after
			// the slide.
			if (brandNew){
				DisplayInfo();
			}
			if (value > op.tu){
				op.tu = value;
			}
		}	

		twPos = gameObject.AddComponent<TweenPosition>();
		twPos.from = transform.localPosition;
		twPos.to = new Vector3(destination.x, destination.y, 0);
		if (canAnim){
			twPos.duration = 0.2f;
		} else {
			twPos.duration = 0.1f;
		}
		twPos.animationCurve = curve;
		twPos.PlayForward();
		
		StartCoroutine(Anim(lastDir));
	}
	
	IEnumerator Anim(int dir){
		// The 0.2 s wait covers the slide, which is 0.2 s, or 0.1 s with animation off.
		yield return new WaitForSeconds(0.1f + 0.1f);
		Destroy(twPos);
		if (!leftForDead){
			DisplayInfo();
			if (brandNew){
				brandNew = false;
			}else if (newValue){
				if (canAnim){
					animation.Play("Score");
				}
				newValue = false;
				op.Invoke("ScoreHaptic", 0.2f);
				if (canAnim){
					yield return new WaitForSeconds(0.2f);
					GameObject go = NGUITools.AddChild(scoreParent, scorePrefab);
					go.transform.localPosition = destination;
					go.SetActive(true);
					go.SendMessage("ShowScore", value);
					
				}
			}
		}else if (leftForDead){
			// Directions 1 to 4 pick pivots Top, Bottom, Right and Left; other values keep the
			// pivot.
			if (dir == 1){
				gameObject.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Top;
			}else if (dir == 2){
				gameObject.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Bottom;
			}else if (dir == 3){
				gameObject.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Right;
			}else if (dir == 4){
				gameObject.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Left;
			}
			// Dropping each depth by one draws the dying tile behind its neighbours.
			dValue.depth --;
			bg.depth --;
			gameObject.GetComponent<UIWidget>().depth --;
			if (canAnim){
				animation.Play("Destroy");
			}
			yield return new WaitForSeconds(0.1f + 0.1f);
			Destroy(gameObject);
		}
	}
	
	void OnEnable(){
		if (needReApply){
			DisplayInfo();
			needReApply = false;
		}
	}
	
	void DisplayInfo(){
		dValue.text = value.ToString();
		// k steps 2, 4, …, 2048, so value 8 picks colour index 2; other values or themes keep the
		// colour.
		int k = 2;
		if (theme == 0){
			for(int i = 0; i < 11; i++){
				if (value == k){
					bg.color = allColors[i];
					break;
				}
				k *= 2;
			}
		}else if (theme == 1){
			for(int i = 0; i < 11; i++){
				if (value == k){
					bg.color = allColorsB[i];
					break;
				}
				k *= 2;
			}
		}else if (theme == 2){
			for(int i = 0; i < 11; i++){
				if (value == k){
					bg.color = allColorsC[i];
					break;
				}
				k *= 2;
			}
		}else if (theme == 3){
			for(int i = 0; i < 11; i++){
				if (value == k){
					bg.color = allColorsD[i];
					break;
				}
				k *= 2;
			}
		}
	}
}
