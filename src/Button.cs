/*
 * Swaps a sprite button between normal and pressed images, keeping a default image set and an
 * alternate set used while SaveData.Common.KeyAssign_PC is on. The Set*Image methods load textures
 * by name, build sprites and fill both sets. Each frame, Update re-picks the active pair when the
 * setting changes. A mouse or cancel-key release, or the pointer leaving the button, restores the
 * normal image.
 */
using UnityEngine;
using System;

public class Button : SpriteBase{
	public bool Enabled = true;
	public bool Breakable = true;
	public Sprite PressedImage;
	public Sprite NormalImage;
	public string PressedImageName;
	public string NormalImageName;
	public Sprite PressedImage_NotKeyAssign;
	public Sprite NormalImage_NotKeyAssign;
	public Sprite PressedImage_KeyAssign;
	public Sprite NormalImage_KeyAssign;
	public AudioSource ButtonSound;
	public GameObject ActionTarget;
	public string ActionMethod;
	public Action OnPressed;
  public bool isPress;
	public Action OnHold;
	public Action OnReleased;
	public Action OnClicked;
	public GameObject Right, Left, Up, Down;
	public Action RightTask, LeftTask, UpTask, DownTask, CenterkeyTask;
	public GameObject Text;

	/// <summary>
	/// Last seen value of the setting, so Update re-picks images only when it changes.
	/// </summary>
	bool isKeyAssign;

	void Start(){
		isKeyAssign = SaveData.Common.KeyAssign_PC;
	}

	void Update(){
		if(isKeyAssign != SaveData.Common.KeyAssign_PC){
			isKeyAssign = SaveData.Common.KeyAssign_PC;
			if(isKeyAssign){
				// A missing key-assign sprite falls back to the default one, so a button with only
				// one set still shows an image.
				if(PressedImage_KeyAssign != null){
					PressedImage = PressedImage_KeyAssign;
				}else{
					PressedImage = PressedImage_NotKeyAssign;
				}
				if(NormalImage_KeyAssign != null){
					NormalImage = NormalImage_KeyAssign;
				}else{
					NormalImage = NormalImage_NotKeyAssign;
				}
			}else{
				PressedImage = PressedImage_NotKeyAssign;
				NormalImage = NormalImage_NotKeyAssign;
			}
			GetComponent<SpriteRenderer> ().sprite = NormalImage;
		}

		// Restores the normal image on any release, even one outside this button; buttons without
		// a pressed image keep their current sprite.
		if(Input.GetMouseButtonUp(0) || KeyInput.Cancel(KeyInput.KeyPhase.Release)){
		  if (PressedImage != null) {
		    GetComponent<SpriteRenderer>().sprite = NormalImage;
		  }
		}
	}

	public void SetPressedImage (string str, string str_key="") {
		// Reloads only when the name differs from the last one loaded; a null name instead clears
		// the pressed image below.
		if (str != "" && str != null && str != PressedImageName) {
			Texture2D t = Game.LoadStreamImage(str, true);
			// Pivot at the centre and 100 pixels per unit, e.g. a 200x100 texture becomes a 2x1
			// unit sprite.
			PressedImage_NotKeyAssign = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100);
			PressedImage = PressedImage_NotKeyAssign;
			PressedImageName = str;

			if(str_key != null && str_key != ""){
				SetPressedImage_KeyPC (str_key);
			}else{
				// Without an explicit key variant, looks for one with the same name under the
				// ui_v_pc/ui/ prefix.
				SetPressedImage_KeyPC ("ui_v_pc/ui/"+str);
			}
		}
		if(str == null){
			PressedImage = null;
		}
		// Takes the normal image from whatever the renderer shows now, so SetNormalImage must run
		// first, as SetImage does.
		NormalImage = GetComponent<SpriteRenderer> ().sprite;
	}

	public void SetPressedImage_KeyPC (string str) {
		if (str != "" && str != null) {
			Texture2D t = Game.LoadStreamImage (str, true);
			// Textures one pixel or less in either dimension are ignored, keeping the previous
			// key-assign sprite.
			if (t.height > 1 && t.width > 1) {
				PressedImage_KeyAssign = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100);
				if (SaveData.Common.KeyAssign_PC == true) {
					PressedImage = PressedImage_KeyAssign;
				}
			}
		}
	}

	public void SetNormalImage (string str, string str_key="") {
		if (str != "" && str != null && str != NormalImageName) {
			Texture2D t = Game.LoadStreamImage(str, true);
			NormalImage_NotKeyAssign = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100);
			NormalImage = NormalImage_NotKeyAssign;
			NormalImageName = str;

			if(str_key != null && str_key != ""){
				SetNormalImage_KeyPC (str_key);
			}else{
				SetNormalImage_KeyPC ("ui_v_pc/ui/"+str);
			}
		}
		GetComponent<SpriteRenderer> ().sprite = NormalImage;
	}

	public void SetNormalImage_KeyPC (string str) {
		if (str != "" && str != null) {
			Texture2D t = Game.LoadStreamImage (str, true);
			if (t.height > 1 && t.width > 1) {
				NormalImage_KeyAssign = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100);
				if (SaveData.Common.KeyAssign_PC == true) {
					NormalImage = NormalImage_KeyAssign;
				}
			}
		}
		GetComponent<SpriteRenderer> ().sprite = NormalImage;
	}

	public void SetImage (string normal, string pressed) {
		SetNormalImage (normal);
		SetPressedImage (pressed);
	}

	public void SetText (string text, int pt, Color c = default(Color)) {
		if (text != null) {
			if (Text != null) {
				// Replaces any earlier label so repeated calls don't stack texts; a null text
				// keeps the current one.
				Destroy (Text);
			}
			var bound = GetComponent<Renderer>().bounds;
			// Drawn one priority above the button, centred in a box the size of the button's
			// rendered bounds.
			GameObject o = Game.NewText(InitialPos.x, InitialPos.y, (int)Priority + 1, text, pt, new Rect(InitialPos.x, InitialPos.y, bound.size.x, bound.size.y), c, Game.TextAlign.Center);
			o.transform.parent = this.transform;
			Text = o;
		}
	}

	void OnMouseExit(){
		if (PressedImage != null) {
			GetComponent<SpriteRenderer>().sprite = NormalImage;
		}
    isPress = false;
	}

}
