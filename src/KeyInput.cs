/*
 * Turns keyboard, gamepad, touch and mouse input into menu navigation and callbacks for a Unity
 * scene. Each Update first checks the locks. It then moves a four-corner highlight cursor between
 * linked Button objects or fires arrow callbacks, polls the action keys and on-screen shortcut
 * buttons, and handles touch flicks and scrolls, mouse presses on raycast Buttons and the mouse
 * wheel. The direction helpers merge arrow keys with analog axes, whose press and release edges
 * are tracked in AxisFlag. Static helpers set the Up, Down, Left and Right links between Buttons
 * by position or by array order, and SetCursor and ClearCursor move or hide the corner sprites and
 * keep target and FirstTarget in step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;



public class KeyInput : MonoBehaviour
{
	/// <summary>
	/// Static, so setting it stops input handling in every KeyInput at once; Update still advances
	/// its repeat and wait timers before returning.
	/// </summary>
	public static bool AllLock = false;
	/// <summary>
	/// When false, Update returns right after the timers, like AllLock but for this instance only.
	/// </summary>
	public bool Enabled = true;

	/// <summary>
	/// Each flag gates one part of Update: CursorInput the arrow navigation, ButtonInput the action
	/// keys and shortcuts, FlickInput the OnFlick callback, ClickInput mouse callbacks on Buttons,
	/// and ScrollInput the scroll and wheel callbacks.
	/// </summary>
	public bool CursorInput = true;
	public bool ButtonInput = true;
	public bool FlickInput = true;
	public bool ClickInput = true;
	public bool ScrollInput = true;

	/// <summary>
	/// Root of the four corner sprites built in Awake; hiding it hides the whole cursor while the
	/// corners are still its children.
	/// </summary>
	GameObject Cursor;
	SpriteBase TL, BL, TR, BR;
	/// <summary>
	/// Object the cursor currently frames; arrow keys follow the Button links from here, and while
	/// it is null the arrow keys bring the cursor back at FirstTarget.
	/// </summary>
	public GameObject target = null;
	/// <summary>
	/// Where the cursor reappears on the first arrow press while target is null; ClearCursor stores
	/// the last target here.
	/// </summary>
	public GameObject FirstTarget;

	public enum Direction
	{
		Neutral,
		Up,
		Down,
		Left,
		Right
	}

	/// <summary>
	/// Default means held, Press the frame the input went down, Release the frame it came up.
	/// </summary>
	public enum KeyPhase
	{
		Default,
		Press,
		Release,
		Empty,
	}

	/// <summary>
	/// Set after each handled arrow or submit, and cleared once the Horizontal, Vertical and Submit
	/// axes all rest below 0.1.
	/// </summary>
	bool repeatFlag;
	/// <summary>
	/// repeatCount is how long a direction has been held and repeatInterval the time since the last
	/// auto-repeat; Repeat compares both.
	/// </summary>
	float repeatCount = 0;
	float repeatInterval = 0;
	/// <summary>
	/// Latched by the first flick of a touch and cleared only when no finger is down, so each touch
	/// contact yields at most one flick.
	/// </summary>
	bool flickInterval = false;
	/// <summary>
	/// Per axis name, whether the stick counts as held: set after a press edge and cleared once the
	/// axis returns within 0.2 of center.
	/// </summary>
	Dictionary<string, bool> AxisFlag = new Dictionary<string,bool>();

	KeyInput() { }

	/// <summary>
	/// Builds the cursor once from four copies of the same corner sprite, rotated 0, 90, 270 and
	/// 180 degrees, all parented under one root set to z -1000.
	/// </summary>
	void Awake()
	{
		Cursor = new GameObject();
		Cursor.name = "KeyCursor";
		Cursor.transform.parent = gameObject.transform;
		Cursor.SetZ(-1000);
		TL = Game.NewSprite(1000, 1000, "keycursor_1", 1000, false, false, true);
		TL.transform.parent = Cursor.transform;
		BL = Game.NewSprite(1000, 1200, "keycursor_1", 1000, false, false, true);
		BL.transform.Rotate(0, 0, 90);
		BL.transform.parent = Cursor.transform;
		TR = Game.NewSprite(1200, 1000, "keycursor_1", 1000, false, false, true);
		TR.transform.Rotate(0, 0, 270);
		TR.transform.parent = Cursor.transform;
		BR = Game.NewSprite(1200, 1200, "keycursor_1", 1000, false, false, true);
		BR.transform.Rotate(0, 0, 180);
		BR.transform.parent = Cursor.transform;

		
		// Each corner pulses between its color and a 0.75 grey over one second, back and forth
		// without end.
		Action<GameObject> anime = (t) => iTween.ColorTo(t, iTween.Hash("r", 0.75f, "g", 0.75f, "b", 0.75f, "time", 1f, "looptype", "pingPong"));
		anime(TL.gameObject);
		anime(BL.gameObject);
		anime(TR.gameObject);
		anime(BR.gameObject);
	}

	/// <summary>
	/// Left, Right, Down and Up each OR an arrow key with the matching half of an analog axis past
	/// 0.5, asking both sources for the same phase.
	/// </summary>
	bool Left(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.LeftArrow) || Axis("Horizontal", -0.5, phase);
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.LeftArrow) || Axis("Horizontal", -0.5, phase);
			default: return Input.GetKey(KeyCode.LeftArrow) || Axis("Horizontal", -0.5, phase);
		}
	}
	bool Right(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.RightArrow) || Axis("Horizontal", 0.5, phase);
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.RightArrow) || Axis("Horizontal", 0.5, phase);
			default: return Input.GetKey(KeyCode.RightArrow) || Axis("Horizontal", 0.5, phase);
		}
	}
	bool Down(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.DownArrow) || Axis("Vertical", -0.5, phase);
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.DownArrow) || Axis("Vertical", -0.5, phase);
			default: return Input.GetKey(KeyCode.DownArrow) || Axis("Vertical", -0.5, phase);
		}
	}
	bool Up(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.UpArrow) || Axis("Vertical", 0.5, phase);
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.UpArrow) || Axis("Vertical", 0.5, phase);
			default: return Input.GetKey(KeyCode.UpArrow) || Axis("Vertical", 0.5, phase);
		}
	}
	/// <summary>
	/// Turns an analog axis into key-like edges. Press is true when the value passes the threshold
	/// on its side while the flag is clear, and then sets the flag; Default is true only once the
	/// flag is set; Release is true when the value is within 0.2 of center while the flag is set.
	/// Values between 0.2 and the threshold change nothing.
	/// </summary>
	bool Axis(string axis, double threshold, KeyPhase p = KeyPhase.Default)
	{
		// Only the sign of threshold picks the side; its magnitude is the trigger level.
		int t = Math.Sign(threshold);
		float val = Input.GetAxis(axis);
		if (AxisFlag.ContainsKey(axis) == false)
		{
			AxisFlag[axis] = false;
		}
		bool flag = false;
		if (Math.Abs(val) > Math.Abs(threshold) && Math.Sign(val) == t && p == KeyPhase.Default && AxisFlag[axis])
		{
			flag = true;
		}
		else if (Math.Abs(val) > Math.Abs(threshold) && Math.Sign(val) == t && p == KeyPhase.Press && !AxisFlag[axis])
		{
			flag = true;
			StartCoroutine(Game.EndFrame(() => AxisFlag[axis] = true));
		}
		else if (Math.Abs(val) <= 0.2 && p == KeyPhase.Release && AxisFlag[axis])
		{
			// Release is not tied to a side: once Horizontal centers after a push either way,
			// Left(Release) and Right(Release) both return true.
			flag = true;
		}
		// Clearing applies whatever phase was asked, so after centering the next push is again a
		// fresh Press.
		if (Math.Abs(val) <= 0.2 && AxisFlag[axis])
		{
			StartCoroutine(Game.EndFrame(() => AxisFlag[axis] = false));
		}
		return flag;
	}

	/// <summary>
	/// L1, R1, Menu, Option and Plus each accept a joystick button, one or two keyboard keys and a
	/// named Input Manager button, and any one of them counts.
	/// </summary>
	bool L1(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.Joystick1Button4) || Input.GetKeyDown(KeyCode.RightAlt) || Input.GetKeyDown(KeyCode.A) || Input.GetButtonDown("L1");
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.Joystick1Button4) || Input.GetKeyUp(KeyCode.RightAlt) || Input.GetKeyUp(KeyCode.A) || Input.GetButtonUp("L1");
			default: return Input.GetKey(KeyCode.Joystick1Button4) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.A) || Input.GetButton("L1");
		}
	}
	bool R1(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.Joystick1Button5) || Input.GetKeyDown(KeyCode.RightControl) || Input.GetKeyDown(KeyCode.S) || Input.GetButtonDown("R1");
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.Joystick1Button5) || Input.GetKeyUp(KeyCode.RightControl) || Input.GetKeyUp(KeyCode.S) || Input.GetButtonUp("R1");
			default: return Input.GetKey(KeyCode.Joystick1Button5) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.S) || Input.GetButton("R1");
		}
	}
	/// <summary>
	/// Public and static, so other code can poll it without an instance. The first killKey value is
	/// overwritten, so joystick button 0 counts as Submit, along with Space, Return and the Submit
	/// button.
	/// </summary>
	public static bool Submit(KeyPhase phase = KeyPhase.Default)
	{
		KeyCode killKey = KeyCode.Joystick1Button1;
		killKey = KeyCode.Joystick1Button0;
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(killKey) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetButtonDown("Submit");
			case KeyPhase.Release: return Input.GetKeyUp(killKey) || Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return) || Input.GetButtonUp("Submit");
			default: return Input.GetKey(killKey) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return) || Input.GetButton("Submit");
		}
	}
	/// <summary>
	/// Joystick button 1 ends up as the Cancel key; the right mouse button also cancels, in every
	/// phase.
	/// </summary>
	public static bool Cancel(KeyPhase phase = KeyPhase.Default)
	{
		KeyCode killKey = KeyCode.Joystick1Button0;
		killKey = KeyCode.Joystick1Button1;
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(killKey) || Input.GetKeyDown(KeyCode.X) || Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown("Cancel") || Input.GetMouseButtonDown(1);
			case KeyPhase.Release: return Input.GetKeyUp(killKey) || Input.GetKeyUp(KeyCode.X) || Input.GetKeyUp(KeyCode.Escape) || Input.GetButtonUp("Cancel") || Input.GetMouseButtonUp(1);
			default: return Input.GetKey(killKey) || Input.GetKey(KeyCode.X) || Input.GetKey(KeyCode.Escape) || Input.GetButton("Cancel") || Input.GetMouseButton(1);
		}
	}
	bool Menu(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.Joystick1Button3) || Input.GetKeyDown(KeyCode.Z) || Input.GetButtonDown("Menu");
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.Joystick1Button3) || Input.GetKeyUp(KeyCode.Z) || Input.GetButtonUp("Menu");
			default: return Input.GetKey(KeyCode.Joystick1Button3) || Input.GetKey(KeyCode.Z) || Input.GetButton("Menu");
		}
	}
	bool Option(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.Joystick1Button2) || Input.GetKeyDown(KeyCode.C) || Input.GetButtonDown("Option");
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.Joystick1Button2) || Input.GetKeyUp(KeyCode.C) || Input.GetButtonUp("Option");
			default: return Input.GetKey(KeyCode.Joystick1Button2) || Input.GetKey(KeyCode.C) || Input.GetButton("Option");
		}
	}
	bool Plus(KeyPhase phase = KeyPhase.Default)
	{
		switch (phase)
		{
			case KeyPhase.Press: return Input.GetKeyDown(KeyCode.Joystick1Button7) || Input.GetKeyDown(KeyCode.V) || Input.GetButtonDown("Plus");
			case KeyPhase.Release: return Input.GetKeyUp(KeyCode.Joystick1Button7) || Input.GetKeyUp(KeyCode.V) || Input.GetButtonUp("Plus");
			default: return Input.GetKey(KeyCode.Joystick1Button7) || Input.GetKey(KeyCode.V) || Input.GetButton("Plus");
		}
	}
	/// <summary>
	/// Auto-repeat for a held direction: after 0.8 seconds of holding, it returns true whenever
	/// more than 0.06 seconds have passed since the last true, then restarts that interval. With
	/// one call per frame at 60 fps that is every fourth frame.
	/// </summary>
	bool Repeat()
	{
		if (repeatInterval > 0.06f && repeatCount > 0.8f)
		{
			repeatInterval = 0;
			return true;
		}
		return false;
	}

	/// <summary>
	/// inputWait counts down every frame and Update skips input while it is above zero; each
	/// handled input reloads it from INPUT_WAIT, which at zero adds no pause.
	/// </summary>
	const float INPUT_WAIT = 0f;
	float inputWait;
	bool isClick;
	/// <summary>
	/// Screen position of the last left press, used on release to tell a click from a drag.
	/// </summary>
	Vector2 lastClick;
	/// <summary>
	/// Mouse position from the previous frame, turning a held drag into a world-space delta for
	/// OnScroll.
	/// </summary>
	Vector2 lastMousePosition;
	/// <summary>
	/// Touch recorded at contact start and again after each flick; flick distance is measured from
	/// it.
	/// </summary>
	Touch firstTouch;
	bool lastVerticalFlag;
	bool lastHorizontalFlag;


	/// <summary>
	/// Callbacks set by other code; each is null-checked before use, so any may stay unset.
	/// </summary>
	public Action<Direction> OnArrowKey;
	public Action<Direction, int> OnFlick;

	public Action OnSubmitKey;
	public Action OnCancelKey;
	public Action OnMenuKey;
	public Action OnOptionKey;
	public Action OnL1Key;
	public Action OnR1Key;
	public Action OnPlusKey;
	/// <summary>
	/// When set, SetCursor hands the object to this callback instead of drawing the corners.
	/// </summary>
	public Action<GameObject> OverwriteCursor;

	/// <summary>
	/// On-screen buttons driven by Cancel, Menu, Option, L1, R1 and Plus, paired by index in
	/// Update; they get image swaps and press, hold, release and click callbacks.
	/// </summary>
	public Button ShortcutCancel;
	public Button ShortcutMenu;
	public Button ShortcutOption;
	public Button ShortcutL1;
	public Button ShortcutR1;
	public Button ShortcutPlus;

	public Action<Vector2, Vector2> OnScroll;
	public Action<float> OnMouseWheel;
	/// <summary>
	/// Set to 0.05 seconds on each new touch or left press; OnScroll waits until it runs out, so
	/// the first 0.05 seconds of a drag send no scroll.
	/// </summary>
	float scrollWait = 0f;

	void Update()
	{
		// Both timers run before the lock checks, so they keep moving while input is locked.
		repeatInterval += Time.deltaTime;
		inputWait -= Time.deltaTime;
		if (Game.SceneChangeLock)
		{
			return;
		}
		if (!Enabled)
		{
			return;
		}
		if (AllLock)
		{
			return;
		}
		if (inputWait > 0f)
		{
			return;
		}
		// repeatCount grows only while some direction is held and drops to zero as soon as none
		// is, so auto-repeat restarts its 0.8-second delay.
		if (Up(KeyPhase.Default) || Down(KeyPhase.Default) || Left(KeyPhase.Default) || Right(KeyPhase.Default))
		{
			repeatCount += Time.deltaTime;
		}
		else
		{
			repeatInterval = 0;
			repeatCount = 0;
		}


//カーソル有効時処理
		if (target != null && CursorInput)
		{
			// A held direction fires only when Repeat allows it, a fresh press always does. Each
			// branch handles one input and returns, so action keys, touch and mouse wait for the
			// next frame.
			if (Up(KeyPhase.Default) && Repeat() || Up(KeyPhase.Press))
			{

				// Moves only if the neighbor link exists and carries a Button; otherwise the
				// Button's UpTask, if any, handles the edge and target stays. A target without a
				// Button never moves but still gets OnArrowKey.
				if (target.GetComponent<Button>() != null)
				{
					Button b = target.GetComponent<Button>();
					if (b.Up != null && b.Up.GetComponent<Button>() != null)
					{
						target = b.Up;
					}
					else
					{
						if (b.UpTask != null)
							b.UpTask();
					}
				}
				SetCursor(target, false);
				if (OnArrowKey != null)
				{
					OnArrowKey(Direction.Up);
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			}
			else if (Right(KeyPhase.Default) && Repeat() || Right(KeyPhase.Press))
			{
				if (target.GetComponent<Button>() != null)
				{
					Button b = target.GetComponent<Button>();
					if (b.Right != null && b.Right.GetComponent<Button>() != null)
					{
						target = b.Right;
					}
					else
					{
						if (b.RightTask != null)
							b.RightTask();
					}
				}
				SetCursor(target, false);
				if (OnArrowKey != null)
				{
					OnArrowKey(Direction.Right);
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			}
			else if (Down(KeyPhase.Default) && Repeat() || Down(KeyPhase.Press))
			{
				if (target.GetComponent<Button>() != null)
				{
					Button b = target.GetComponent<Button>();
					if (b.Down != null && b.Down.GetComponent<Button>() != null)
					{
						target = b.Down;
					}
					else
					{
						if (b.DownTask != null)
							b.DownTask();
					}
				}
				// Unlike the other three directions, OnArrowKey runs here before SetCursor, so the
				// handler runs before the cursor is redrawn or OverwriteCursor is called.
				if (OnArrowKey != null)
				{
					OnArrowKey(Direction.Down);
				}
				SetCursor(target, false);
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			}
			else if (Left(KeyPhase.Default) && Repeat() || Left(KeyPhase.Press))
			{
				if (target.GetComponent<Button>() != null)
				{
					Button b = target.GetComponent<Button>();
					if (b.Left != null && b.Left.GetComponent<Button>() != null)
					{
						target = b.Left;
					}
					else
					{
						if (b.LeftTask != null)
							b.LeftTask();
					}
				}
				SetCursor(target, false);
				if (OnArrowKey != null)
				{
					OnArrowKey(Direction.Left);
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			}
			else if (Submit(KeyPhase.Release) && target.GetComponent<Button>() != null)
			{
				// Submit acts on release. Callbacks run in this order: OnClicked, OnPressed,
				// OnReleased, the ActionMethod message, then CenterkeyTask. A target without a
				// Button falls through to the sections below.
				Button b = target.GetComponent<Button>();
				if (b.OnClicked != null)
					b.OnClicked();
				if (b.OnPressed != null)
					b.OnPressed();
				if (b.OnReleased != null)
					b.OnReleased();
				if (b.ActionTarget != null)
				{
					b.ActionTarget.SendMessage(b.ActionMethod);
				}
				// Checked again because an earlier callback may have cleared target, for example
				// through ClearCursor.
				if (target != null && b.CenterkeyTask != null)
				{
					b.CenterkeyTask();
				}
				repeatFlag = true;
				inputWait = INPUT_WAIT;
				return;
			}
		}
//カーソルなし処理
		if (CursorInput)
		{
			// An arrow reaches this point only when no target is set, since with a target the same
			// checks returned above. The loop does not stop early, so two directions pressed
			// together each fire OnArrowKey, and Update goes on.
			Func<KeyPhase, bool>[] arrowFuncs = { Up, Down, Left, Right };
			Direction[] arrowDs = { Direction.Up, Direction.Down, Direction.Left, Direction.Right };
			for (int i = 0; i < 4; i++)
			{
				if (arrowFuncs[i](KeyPhase.Press) || (arrowFuncs[i](KeyPhase.Default) && Repeat()))
				{
					if (FirstTarget != null)
					{
						target = FirstTarget;
					}
					if (target != null)
					{
						SetCursor(target, false);
					}
					if (OnArrowKey != null)
					{
						OnArrowKey(arrowDs[i]);
					}
					repeatFlag = true;
					inputWait = INPUT_WAIT;
				}
			}
		}
//ボタン処理
		if (ButtonInput)
		{
			// Only the first released key with a handler fires, in the listed order, so Submit
			// outranks Cancel and the rest. While CursorInput is on, Submit on a Button target
			// never gets here, as that case returned above.
			Func<KeyPhase, bool>[] buttonFuncs = { Submit, Cancel, Menu, Option, L1, R1, Plus };
			Action[] buttonActs = { OnSubmitKey, OnCancelKey, OnMenuKey, OnOptionKey, OnL1Key, OnR1Key, OnPlusKey };
			for (int i = 0; i < buttonFuncs.Length; i++)
			{
				if (buttonFuncs[i] != null && buttonActs[i] != null && buttonFuncs[i](KeyPhase.Release))
				{
					buttonActs[i]();
					inputWait = INPUT_WAIT;
					break;
				}
			}
			// Element i of buttons pairs with element i of btnFuncs; shortcuts without a
			// SpriteRenderer are skipped.
			Button[] buttons = { ShortcutCancel, ShortcutMenu, ShortcutOption, ShortcutL1, ShortcutR1, ShortcutPlus };
			Func<KeyPhase, bool>[] btnFuncs = { Cancel, Menu, Option, L1, R1, Plus };
			for (int i = 0; i < buttons.Length; i++)
			{
				Button btn = buttons[i];
				if (btn == null || btn.GetComponent<SpriteRenderer>() == null)
					continue;
				// On release the normal image and OnReleased come first; a shortcut with an
				// OnClicked ends the loop after clicking, one without moves on to the next
				// shortcut and skips its own press and hold checks.
				if (btnFuncs[i](KeyPhase.Release) && btn != null)
				{
					if (btn.NormalImage != null)
						btn.GetComponent<SpriteRenderer>().sprite = btn.NormalImage;
					btn.OnReleased?.Invoke();
					if (btn.OnClicked == null)
						continue;
					btn.OnClicked();
					inputWait = INPUT_WAIT;
					break;
				}
				// The else-if keeps OnHold off the press frame, when the key also reads as held.
				if (btnFuncs[i](KeyPhase.Press))
				{
					if (btn.PressedImage != null)
						btn.GetComponent<SpriteRenderer>().sprite = btn.PressedImage;
					btn.OnPressed?.Invoke();
				}
				else if (btnFuncs[i](KeyPhase.Default))
				{
					if (btn.PressedImage != null)
						btn.GetComponent<SpriteRenderer>().sprite = btn.PressedImage;
					btn.OnHold?.Invoke();
				}
			}
		}

		if (Mathf.Abs(Input.GetAxis("Horizontal")) < 0.1 && Mathf.Abs(Input.GetAxis("Vertical")) < 0.1 && Mathf.Abs(Input.GetAxis("Submit")) < 0.1)
		{
			repeatFlag = false;
		}
		scrollWait -= Time.deltaTime;

//スマホ向けUI処理
		if (Input.touchCount > 0)
		{
			// Only the first touch is read. Every new contact calls SoundController.PlaySystemSE,
			// even with all input flags off.
			if (Input.touches[0].phase == TouchPhase.Began)
			{
				SoundController.PlaySystemSE(GameInitialize.SystemSe);
				firstTouch = Input.touches[0];
				scrollWait = 0.05f;
			}
			// The flick threshold is 150 pixels on a 1280-wide screen and scales with width: a
			// 1920-wide screen needs 225 pixels.
			if (Vector2.Distance(Input.touches[0].position, firstTouch.position) > 150 * (Screen.width / 1280f))
			{
				Vector2 tmp = Input.touches[0].position - firstTouch.position;
				// Angles run counterclockwise from the right: a drag of (0, 200) gives 90 degrees,
				// Up; (-200, -10) gives about -177, Left.
				float angle = Mathf.Rad2Deg * Mathf.Atan2(tmp.y, tmp.x);

				Direction dir = Direction.Neutral;

				if (angle > -45 && angle <= 45) dir = Direction.Right;
				if (angle > 45 && angle <= 135) dir = Direction.Up;
				if ((angle > 135 && angle <= 180) || (angle <= -135 && angle >= -180)) dir = Direction.Left;
				if (angle > -135 && angle <= -45) dir = Direction.Down;

				if (dir != Direction.Neutral && !flickInterval)
				{
					flickInterval = true;
					firstTouch = Input.touches[0];
					// Goes to the nearest object at or above this one that implements
					// IKeyListener, whatever FlickInput is; only the OnFlick callback honors that
					// flag.
					ExecuteEvents.ExecuteHierarchy<IKeyListener>(this.gameObject, null, (listener, ev) =>
					{
						listener.OnFlick(dir, 1);
					});
					if (OnFlick != null && FlickInput)
						OnFlick(dir, 1);
				}
			}
			if (OnScroll != null && scrollWait <= 0 && ScrollInput)
			{
				// Touch scrolls pass a screen-space position and per-frame delta, while mouse
				// drags below pass world-space values.
				OnScroll(Input.touches[0].position, Input.touches[0].deltaPosition);
			}
			if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
			{
				scrollWait = 0f;
			}
		}
		else
		{
			flickInterval = false;
		}

//マウス入力処理
		if (Input.GetMouseButtonDown(0))
		{
			lastClick = Input.mousePosition;
			RaycastHit2D[] hits = RaycastHitAll();
			if (hits != null && hits.Length > 0)
			{
				// Buttons under the pointer are pressed in RaycastHitAll order until one marked
				// Breakable, which is itself still pressed, ends the pass.
				foreach (var h in hits)
				{

					Button b;
					if ((b = h.collider.gameObject.GetComponent<Button>()) != null)
					{
						if (b.OnPressed != null && ClickInput)
							b.OnPressed();
						if (ClickInput)
							b.isPress = true;
						if (b.PressedImage != null && ClickInput)
							b.GetComponent<SpriteRenderer>().sprite = b.PressedImage;
					}
					if (b != null && b.Breakable)
						break;
				}
			}
			scrollWait = 0.05f;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			RaycastHit2D[] hits = RaycastHitAll();
			if (hits != null && hits.Length > 0)
			{
				foreach (var h in hits)
				{

					Button b = h.collider.gameObject.GetComponent<Button>();
					if (b == null)
						continue;
					if (b.NormalImage != null && b.PressedImage != null)
						b.GetComponent<SpriteRenderer>().sprite = b.NormalImage;
					if (b != null && b.OnReleased != null && ClickInput)
						b.OnReleased();
					// A release counts as a click only if the pointer moved less than 45 pixels at
					// 1280 width since the press, 67.5 at 1920. Release reaches every Button under
					// the pointer up to a Breakable one, pressed or not.
					if (Vector2.Distance(lastClick, Input.mousePosition) < 45 * (Screen.width / 1280f) && b != null && b.OnClicked != null && ClickInput)
						b.OnClicked();
					if (b.Breakable)
						break;
				}
			}
			scrollWait = 0f;
		}
		else if (Input.GetMouseButton(0))
		{
			RaycastHit2D[] hits = RaycastHitAll();
			if (hits != null && hits.Length > 0)
			{
				foreach (var h in hits)
				{

					Button b = h.collider.gameObject.GetComponent<Button>();
					// Hold fires only for Buttons whose press was taken with ClickInput on, as
					// marked by isPress.
					if (b != null && b.isPress && b.OnHold != null && ClickInput)
						b.OnHold();
					if (b != null && b.Breakable)
						break;
				}
			}
			if (OnScroll != null)
			{
				// World-space movement since last frame; once scrollWait is over, OnScroll gets
				// the pointer's world position and this delta.
				var m = Camera.main.ScreenToWorldPoint(Input.mousePosition) - Camera.main.ScreenToWorldPoint(lastMousePosition);
				if (scrollWait <= 0 && ScrollInput)
				{
					OnScroll(Camera.main.ScreenToWorldPoint(Input.mousePosition), m);
				}
			}
		}
		lastMousePosition = Input.mousePosition;
		// The wheel goes to OnMouseWheel when it is set; otherwise it goes to OnScroll as a
		// vertical delta of ten times the axis, with a zero position.
		if (Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0.1f)
		{
			if (OnMouseWheel != null && ScrollInput)
			{
				OnMouseWheel(Input.GetAxis("Mouse ScrollWheel"));
			}
			else if (OnScroll != null && ScrollInput)
				OnScroll(new Vector2(), new Vector2(0, Input.GetAxis("Mouse ScrollWheel") * 10));
		}

	}


	/// <summary>
	/// A zero-direction ray from the pointer's world point returns every 2D collider under it. The
	/// sort puts lower sortingLayerID values first, then higher sortingOrder, then lower z, so
	/// within a layer order 5 comes before order 2. Hits without a Renderer compare equal with
	/// anything.
	/// </summary>
	RaycastHit2D[] RaycastHitAll()
	{
		RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

		Array.Sort(hits, (x, y) =>
		{
			Renderer xs = x.collider.GetComponent<Renderer>();
			Renderer ys = y.collider.GetComponent<Renderer>();
			if (xs == null || ys == null || x.collider.gameObject == y.collider.gameObject)
				return 0;
			if (xs.sortingLayerID != ys.sortingLayerID)
				return xs.sortingLayerID - ys.sortingLayerID;
			if (xs.sortingOrder != ys.sortingOrder)
				return ys.sortingOrder - xs.sortingOrder;
			if (y.transform.position.z < x.transform.position.z)
				return 1;
			if (y.transform.position.z > x.transform.position.z)
				return -1;
			return 0;
		});

		return hits;
	}

	/// <summary>
	/// Hides and resets the corner sprites and keeps the current target as FirstTarget, so the next
	/// arrow press brings the cursor back there. With nextTarget, both fields point to it, but
	/// nothing is drawn until SetCursor or an arrow press.
	/// </summary>
	public void ClearCursor(GameObject nextTarget = null)
	{
        if (TL != null) { TL.RestoreInitialPos(); TL.gameObject.SetActive(false); }
        if (BL != null) { BL.RestoreInitialPos(); BL.gameObject.SetActive(false); }
        if (TR != null) { TR.RestoreInitialPos(); TR.gameObject.SetActive(false); }
        if (BR != null) { BR.RestoreInitialPos(); BR.gameObject.SetActive(false); }
		if (target != null)
		{
			FirstTarget = target;
		}
		target = null;
		if(nextTarget != null){
			FirstTarget = nextTarget;
			target = nextTarget;
		}
	}

	/// <summary>
	/// Puts the corners on the corners of obj's renderer bounds, offset to z -1000 from obj, and
	/// makes obj the target. For a 200 by 100 object at the origin, TL goes to (-100, 50, -1000)
	/// and BR to (100, -50, -1000). obj needs a Renderer; a null obj does nothing.
	/// </summary>
	public void SetCursor(GameObject obj, bool changeScale = false)
	{
		if (obj == null)
		{
			return;
		}
		// On this path target is not updated; Update sets target before calling here, but other
		// callers get no such update.
		if (OverwriteCursor != null)
		{
			Cursor.SetActive(false);
			OverwriteCursor(obj);
			return;
		}
		if (TL != null && BL != null && TR != null && BR != null)
		{
			TL.gameObject.SetActive(true);
			BL.gameObject.SetActive(true);
			TR.gameObject.SetActive(true);
			BR.gameObject.SetActive(true);
			var objW = obj.GetComponent<Renderer>().bounds.size.x;
			var objH = obj.GetComponent<Renderer>().bounds.size.y;
			TL.transform.position = obj.transform.position + new Vector3(-objW / 2, objH / 2, -1000);
			BL.transform.position = obj.transform.position + new Vector3(-objW / 2, -objH / 2, -1000);
			TR.transform.position = obj.transform.position + new Vector3(objW / 2, objH / 2, -1000);
			BR.transform.position = obj.transform.position + new Vector3(objW / 2, -objH / 2, -1000);
			target = obj;

			// The corners move under this object, take obj's world scale as local scale, then are
			// reparented to obj with world positions kept; after that they follow obj and are no
			// longer under the Cursor root.
			if (changeScale)
			{
				TL.transform.SetParent(gameObject.transform);
				BL.transform.SetParent(gameObject.transform);
				TR.transform.SetParent(gameObject.transform);
				BR.transform.SetParent(gameObject.transform);

				var s = obj.transform.lossyScale;
				TL.transform.localScale = s;
				BL.transform.localScale = s;
				TR.transform.localScale = s;
				BR.transform.localScale = s;

				TL.transform.SetParent(obj.transform);
				BL.transform.SetParent(obj.transform);
				TR.transform.SetParent(obj.transform);
				BR.transform.SetParent(obj.transform);
			}
		}
		else
		{
			Debug.LogError("没有生成鼠标");
		}
	}


	/// <summary>
	/// Rebuilds all four links for each Button in list, or for every Button in the scene when list
	/// is null. For each side it picks the nearest Button by getMLength, skipping any whose offset
	/// across the axis reaches yMax or xMax; ties keep the first found. Sides are chosen by
	/// Button.X and Y, distance by transform positions.
	/// </summary>
	public static void SetAutoOrder(Button[] list = null, float xWeight = 1, float yWeight = 1, float xMax = float.MaxValue, float yMax = float.MaxValue)
	{
		if (list == null)
			list = FindObjectsOfType<Button>();
		foreach (Button arrow in list)
		{
			arrow.Right = null;
			arrow.Left = null;
			arrow.Up = null;
			arrow.Down = null;
		}
		foreach (Button curr in list)
		{
			Button r = null, l = null, u = null, d = null;
			foreach (Button next in list)
			{
				// Larger X lands in l, which becomes the Right link; larger Y lands in d, which
				// becomes Up. With weights of 1 and X and Y equal to positions, from (0,0) a
				// Button at (100,0) beats one at (50,80), 100 against 130.
				if (curr.X < next.X && Math.Abs(curr.Y - next.Y) < yMax)
				{
					if (l == null)
						l = next;
					else
					{
						if (getMLength(curr.gameObject, next.gameObject, xWeight, yWeight) < getMLength(curr.gameObject, l.gameObject, xWeight, yWeight))
						{
							l = next;
						}
					}
				}
				if (curr.X > next.X && Math.Abs(curr.Y - next.Y) < yMax)
				{
					if (r == null)
						r = next;
					else
					{
						if (getMLength(curr.gameObject, next.gameObject, xWeight, yWeight) < getMLength(curr.gameObject, r.gameObject, xWeight, yWeight))
						{
							r = next;
						}
					}
				}
				if (curr.Y > next.Y && Math.Abs(curr.X - next.X) < xMax)
				{
					if (u == null)
						u = next;
					else
					{
						if (getMLength(curr.gameObject, next.gameObject, xWeight, yWeight) < getMLength(curr.gameObject, u.gameObject, xWeight, yWeight))
						{
							u = next;
						}
					}
				}
				if (curr.Y < next.Y && Math.Abs(curr.X - next.X) < xMax)
				{
					if (d == null)
						d = next;
					else
					{
						if (getMLength(curr.gameObject, next.gameObject, xWeight, yWeight) < getMLength(curr.gameObject, d.gameObject, xWeight, yWeight))
						{
							d = next;
						}
					}
				}
			}
			if (d != null)
			{
				curr.Up = d.gameObject;
			}
			if (u != null)
			{
				curr.Down = u.gameObject;
			}
			if (r != null)
			{
				curr.Left = r.gameObject;
			}
			if (l != null)
			{
				curr.Right = l.gameObject;
			}
		}
	}

	/// <summary>
	/// Weighted Manhattan distance between two positions; a missing object returns float.MaxValue,
	/// farther than any real pair.
	/// </summary>
	static double getMLength(GameObject b, GameObject t, float xWeight, float yWeight)
	{
		if (b == null || t == null)
		{
			return float.MaxValue;
		}
		return Mathf.Abs(b.transform.position.x - t.transform.position.x) * xWeight + Mathf.Abs(b.transform.position.y - t.transform.position.y) * yWeight;
	}

	/// <summary>
	/// Chains the buttons in array order: Up or Down sets each Down link to the next element and
	/// each Up link to the previous one, while Left or Right does the same with Right and Left.
	/// Neutral only clears the links, and loop joins the two ends both ways.
	/// </summary>
	public static void SetStraightOrder(Button[] list, Direction d, bool loop = false)
	{
		foreach (Button arrow in list)
		{
			arrow.Right = null;
			arrow.Left = null;
			arrow.Up = null;
			arrow.Down = null;
		}
		for (int j = 0; j < list.Length; j++)
		{
			if (d == Direction.Down || d == Direction.Up)
			{
				if (j < list.Length - 1)
				{
					list[j].Down = list[j + 1].gameObject;
				}
				if (j > 0)
				{
					list[j].Up = list[j - 1].gameObject;
				}
			}
			else if (d == Direction.Left || d == Direction.Right)
			{
				if (j < list.Length - 1)
				{
					list[j].Right = list[j + 1].gameObject;
				}
				if (j > 0)
				{
					list[j].Left = list[j - 1].gameObject;
				}
			}
		}
		if (loop)
		{
			if (d == Direction.Down || d == Direction.Up)
			{
				list[0].Up = list[list.Length - 1].gameObject;
				list[list.Length - 1].Down = list[0].gameObject;
			}
			else if (d == Direction.Left || d == Direction.Right)
			{
				list[0].Left = list[list.Length - 1].gameObject;
				list[list.Length - 1].Right = list[0].gameObject;
			}
		}
	}

	/// <summary>
	/// Fills in missing return links: if A's Right is B and B has no Left, B's Left becomes A.
	/// Links already set are kept, and every linked object needs a Button.
	/// </summary>
	public static void SetReverseOrder(Button[] list)
	{
		foreach (Button elem in list)
		{
			if (elem.Right != null && elem.Right.GetComponent<Button>().Left == null)
			{
				elem.Right.GetComponent<Button>().Left = elem.gameObject;
			}
			if (elem.Down != null && elem.Down.GetComponent<Button>().Up == null)
			{
				elem.Down.GetComponent<Button>().Up = elem.gameObject;
			}
			if (elem.Left != null && elem.Left.GetComponent<Button>().Right == null)
			{
				elem.Left.GetComponent<Button>().Right = elem.gameObject;
			}
			if (elem.Up != null && elem.Up.GetComponent<Button>().Down == null)
			{
				elem.Up.GetComponent<Button>().Down = elem.gameObject;
			}
		}
	}

	/// <summary>
	/// Destroys the cursor root and the corners under it; corners that SetCursor moved onto a
	/// target with changeScale are no longer under it.
	/// </summary>
	public void Remove()
	{
		if (Cursor != null)
			Destroy(Cursor);
	}

	void OnDestroy()
	{
		Remove();
	}

	/// <summary>
	/// Puts all four corners on the named sorting layer with layerId as their sorting order; Awake
	/// must have built them first.
	/// </summary>
	public void SetLayer(string layerName, int layerId = 0)
	{
		TL.GetComponent<Renderer>().sortingOrder = layerId;
		TL.GetComponent<Renderer>().sortingLayerName = layerName;
		BL.GetComponent<Renderer>().sortingOrder = layerId;
		BL.GetComponent<Renderer>().sortingLayerName = layerName;
		TR.GetComponent<Renderer>().sortingOrder = layerId;
		TR.GetComponent<Renderer>().sortingLayerName = layerName;
		BR.GetComponent<Renderer>().sortingOrder = layerId;
		BR.GetComponent<Renderer>().sortingLayerName = layerName;
	}
	/// <summary>
	/// Turns off every input flag and hides the cursor root. Enabled stays true, so Update still
	/// runs its timers, the touch sound and the scrollWait resets.
	/// </summary>
	public void DisableInputFunction()
	{
		CursorInput = false;
		ButtonInput = false;
		FlickInput = false;
		ClickInput = false;
		ScrollInput = false;
		Cursor.SetActive(false);
	}
	/// <summary>
	/// Shows or hides the cursor root along with the component; Awake runs before the first
	/// OnEnable, so Cursor exists here.
	/// </summary>
	void OnEnable()
	{
		Cursor.gameObject.SetActive(true);
	}
	void OnDisable()
	{
		Cursor.gameObject.SetActive(false);
	}
}
