/*
 * Copies the parent's color onto this object on Awake and every frame, and also copies the
 * material color when both objects have renderers; the object must have a parent.
 */
using UnityEngine;

public class FollowFade : MonoBehaviour{

	void Awake(){
		Alpha ();
	}

	void Update(){
		Alpha ();
	}

	void Alpha(){
		Transform pTrans = gameObject.transform.parent;
		gameObject.SetColor (pTrans.gameObject.GetColor());
		if(gameObject.GetComponent<Renderer>() != null && pTrans.GetComponent<Renderer>() != null){
			gameObject.GetComponent<Renderer>().material.color = pTrans.GetComponent<Renderer>().material.color;
		}
	}
}
