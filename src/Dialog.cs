/*
 * Builds a modal yes/no dialog from a dimming overlay and a box that holds two buttons and a
 * message, with keyboard navigation between the buttons. NewDialog wires each button to close the
 * dialog and then call OnYes or OnNo, and animates the box in. Only after that animation does it
 * hand keyboard focus and the cancel key to the No button. Remove tears the object down and then
 * notifies listeners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Dialog : SpriteBase{
	public GameObject Black;
	public Button YesButton, NoButton;
	SpriteBase bg;
	Sprite toast;
	string yesTextureOn, yesTextureOff, noTextureOn, noTextureOff;
	public Action OnYes, OnNo;
	public Action OnRemove;
	Action OnSceneRemove;
	public KeyInput Key;


	string message { get; set; }

	public static Dialog NewDialog(string message, string yesTextureOn="b02e_on", string yesTextureOff="b02e_off", string noTextureOn="b03_on", string noTextureOff="b03_off", int size=36){
		SoundController.PlaySystemSE (39);
		Dialog dia = Game.NewGameObject().AddComponent<Dialog>();
		dia.name = "Dialog";
		dia.Black = Game.NewButton (0, 0, "black", 90f).gameObject;
		dia.Black.GetComponent<Button>().Scale(new Vector3(80f, 45f));
		dia.Black.SetAlpha(0.2f);
		dia.Black.transform.parent = dia.transform;
		SpriteBase box = Game.NewSprite (280f, 180f, "dialog", 95);
		box.Scale (new Vector3(1.5f, 1.5f));
		box.transform.parent = dia.transform;
		box.name = "box";
		Button yesButton = Game.NewButton (668, 420, yesTextureOff);
		yesButton.Scale (new Vector3(1.2f, 1.2f));
		yesButton.SetPressedImage (yesTextureOn);
		dia.YesButton = yesButton;
		yesButton.transform.parent = box.transform;
		// The dialog is removed before OnYes runs; the No button follows the same order with OnNo.
		yesButton.OnClicked = () => {
			dia.Remove ();
			if (dia.OnYes != null) {
				dia.OnYes ();
			}
		};
		Button noButton = Game.NewButton (348, 420, noTextureOff);
		noButton.Scale (new Vector3(1.2f, 1.2f));
		noButton.SetPressedImage (noTextureOn);
		dia.NoButton = noButton;
		noButton.transform.parent = box.transform;
		noButton.OnClicked = () => {
			dia.Remove ();
			if (dia.OnNo != null) {
				dia.OnNo ();
			}
		};

		GameObject text = Game.NewText (280f, 180, 120, message, size,new Rect (280, 180, 720, 300), Color.white, Game.TextAlign.Center);
		text.transform.parent = box.transform;

		dia.Key = box.gameObject.AddComponent<KeyInput>();
		KeyInput.SetAutoOrder(new Button[]{dia.YesButton, dia.NoButton}, 1f,1f,float.MaxValue,float.MaxValue);

    // Starts 60 units low; the tween below lifts it back to y 60 over 0.1 s after a 0.1 s delay
    // while overlay and box fade in.
    box.transform.Translate(new Vector3(0,-60,0));
		iTween.FadeFrom (dia.Black.gameObject, iTween.Hash ("alpha", 0.4f, "amount", 0f, "time", 0.1f, "delay", 0.1f));
    iTween.MoveTo(box.gameObject, iTween.Hash("y", 60f, "time", 0.1f, "delay", 0.1f));
		iTween.FadeFrom (box.gameObject, iTween.Hash ("alpha", 1.0f, "amount", 0f, "time", 0.1f, "delay", 0.1f));
		// 0.2 s equals delay plus tween time, so focus and the cancel binding arrive once the
		// dialog has finished appearing; cancel then acts like clicking No.
		dia.StartCoroutine(Game.Delay(0.2f, () => {
			dia.Key.FirstTarget = dia.NoButton.gameObject;
			dia.Key.OnCancelKey = () => { 
				dia.NoButton.OnClicked();
			};
		}));
		//レイヤー変更
		dia.Black.GetComponent<Renderer>().sortingOrder = 101;
		// Overlay 101, box 102, buttons and text 103, so the dialog draws above scene sprites with
		// lower orders.
		box.GetComponent<Renderer>().sortingOrder = 102;
		yesButton.GetComponent<Renderer>().sortingOrder = 103;
		noButton.GetComponent<Renderer>().sortingOrder = 103;
		text.GetComponent<Renderer>().sortingOrder = 103;
		dia.Key.SetLayer("UI", 103);
		return dia;
	}

  void Remove() {
	  if (Key != null) {
		  // Destroy takes effect at the end of the frame, so the callbacks below still run on a
		  // live object.
		  GameObject.Destroy(Key);
	  }
	  GameObject.Destroy (gameObject);
		if (OnRemove != null) {
			OnRemove ();
		}
		if (OnSceneRemove != null) {
			OnSceneRemove ();
		}
	}

	void Start(){

	}

	void Update(){

	}

}
