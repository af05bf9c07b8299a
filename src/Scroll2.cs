/*
 * Scrolls and zooms a group of child objects by moving and scaling one container GameObject, which
 * Awake creates and Start parents under this object. Scroll input comes from a KeyInput callback
 * or from touch deltas read in Update, and Update also keeps a decaying fling velocity. Both
 * routes go through DoScroll, which clamps scrollX and scrollY to bounds multiplied by the
 * container's scale. Bounds are set with SetScrollBounds or measured from child renderers by
 * SetAutoBounds, so children must be added before SetAutoBounds is called.
 */
using System;
using UnityEngine;

public class Scroll2 : MonoBehaviour
{
	private Scroll2()
	{
	}

	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(this.ScrollObject);
	}

	private void Awake()
	{
		this.ScrollObject = new GameObject();
		this.ScrollObject.name = "Scroll";
		// OnScroll is wired only when this component adds the KeyInput itself. An existing
		// KeyInput is used as found.
		this.key = base.gameObject.GetComponent<KeyInput>();
		if (this.key == null)
		{
			this.key = base.gameObject.AddComponent<KeyInput>();
			this.key.OnScroll = delegate(Vector2 cur, Vector2 delta)
			{
				// The delta is negated because DoScroll subtracts its argument.
				this.DoScroll(new Vector3(-delta.x, -delta.y));
			};
			this.key.DisableInputFunction();
			this.key.ScrollInput = true;
		}
	}

	private void Start()
	{
		this.ScrollObject.transform.parent = base.gameObject.transform;
	}

	private void Update()
	{
		// Zeroing the velocity while disabled stops an old fling from resuming when scrolling is
		// enabled again.
		if (!this.Enabled || !this.key.ScrollInput)
		{
			this.velocity = Vector2.zero;
		}
		this.DoScroll(-this.velocity);
		// The velocity decays each frame: a magnitude of 10 becomes about 9.52, and it snaps to
		// zero once it falls below 1.
		this.velocity /= 1.05f;
		if (this.velocity.magnitude < 1f)
		{
			this.velocity = Vector2.zero;
		}
		if (this.velocity != Vector2.zero)
		{
			this.DoScroll(new Vector3(0f, 0f));
		}
		if (Input.touchCount > 0)
		{
			Touch touch = Input.touches[0];
			Vector3 vector = touch.deltaPosition;
			// Touch deltas are scaled to a 1280-wide reference, so on a 640-pixel-wide screen a
			// delta doubles.
			vector *= 1280f / (float)Screen.width;
			// Ring buffer of the last five scaled touch deltas, indexed by frameCount modulo 5.
			this.last5[this.frameCount % 5] = vector;
			this.frameCount++;
			Vector2 zero = Vector2.zero;
			if (this.last5.Length == 5)
			{
				zero = this.last5[0];
				// After the loop, the result weights slots 0 to 4 by 1/16, 1/16, 1/8, 1/4 and 1/2.
				for (int i = 0; i < 5; i++)
				{
					zero = Vector2.LerpUnclamped(zero, this.last5[i], 0.5f);
				}
			}
			// A release starts a fling only above 3 reference units per frame. Update applies it
			// as DoScroll(-velocity), so the content keeps moving in the finger's direction.
			if (touch.phase == TouchPhase.Ended && zero.magnitude > 3f * (1280f / (float)Screen.width))
			{
				this.velocity = zero;
				return;
			}
			if (touch.phase == TouchPhase.Stationary && this.velocity != Vector2.zero)
			{
				this.velocity /= 2f;
				return;
			}
			if (touch.phase == TouchPhase.Moved)
			{
				this.velocity = Vector2.zero;
			}
		}
	}

	public void Add(GameObject obj)
	{
		obj.transform.parent = this.ScrollObject.transform;
		SpriteBase spriteBase;
		// InitialPos is taken after reparenting. CenterToObject relies on it.
		if (spriteBase = obj.GetComponent<SpriteBase>())
		{
			spriteBase.InitialPos = GameExtention.Pos2(spriteBase.gameObject, spriteBase.transform.position);
		}
	}

	public void Add(SpriteBase spr)
	{
		this.Add(spr.gameObject);
	}

	public void DoScroll(Vector3 v)
	{
		if (!this.Enabled || !this.key.ScrollInput)
		{
			return;
		}
		this.scrollY -= v.y;
		this.scrollX -= v.x;
		float x = this.ScrollObject.transform.localScale.x;
		// The bounds scale with zoom. Y is clamped to its minimum and then its maximum, so the
		// maximum wins if they cross.
		if (this.yMin * x > this.scrollY)
		{
			this.scrollY = this.yMin * x;
		}
		if (this.yMax * x < this.scrollY)
		{
			this.scrollY = this.yMax * x;
		}
		if (this.xMin * x > this.scrollX)
		{
			this.scrollX = this.xMin * x;
		}
		if (this.xMax * x < this.scrollX)
		{
			this.scrollX = this.xMax * x;
		}
		// This sets the world position, while Zoom reads localPosition.
		this.ScrollObject.transform.position = new Vector3(this.scrollX, this.scrollY);
	}

	public void ScrollToPosition(Vector2 v)
	{
		this.scrollX = v.x;
		this.scrollY = v.y;
		this.DoScroll(new Vector3(0f, 0f));
		this.velocity = Vector2.zero;
	}

	public void CenterToObject(SpriteBase obj)
	{
		float x = this.ScrollObject.transform.localScale.x;
		Vector2 initialPos = obj.InitialPos;
		// The offset is taken from the rect centre, then scaled by zoom and shifted by half the
		// sprite's size. X is negated because revealing content on the right means moving the
		// container left.
		initialPos -= this.scrollInRect.center;
		initialPos *= x;
		initialPos += new Vector2(obj.Width(), obj.Height()) / 2f;
		this.scrollY = initialPos.y;
		this.scrollX = -initialPos.x;
		this.DoScroll(new Vector3(0f, 0f));
		this.velocity = Vector2.zero;
	}

	public void SetScrollBounds(Rect inRect, float yMin, float yMax, float xMin = 3.4028235E+38f, float xMax = -3.4028235E+38f)
	{
		this.scrollInRect = inRect;
		this.yMin = yMin;
		this.yMax = yMax;
		this.xMax = xMax;
		this.xMin = xMin;
	}

	public void SetAutoBounds(Rect inRect = default(Rect), Rect margin = default(Rect))
	{
		this.scrollInRect = inRect;
		// num and num2 hold the renderers' lowest and highest y, num3 and num4 their lowest and
		// highest x.
		float num = float.MaxValue;
		float num2 = float.MinValue;
		float num3 = float.MaxValue;
		float num4 = float.MinValue;
		foreach (Renderer renderer in this.ScrollObject.GetComponentsInChildren<Renderer>(true))
		{
			if (!(renderer == null))
			{
				if (num3 > renderer.bounds.min.x)
				{
					num3 = renderer.bounds.min.x;
				}
				if (num4 < renderer.bounds.max.x)
				{
					num4 = renderer.bounds.max.x;
				}
				if (num > renderer.bounds.min.y)
				{
					num = renderer.bounds.min.y;
				}
				if (num2 < renderer.bounds.max.y)
				{
					num2 = renderer.bounds.max.y;
				}
			}
		}
		this.yMin = 0f - margin.y;
		// For content 2000 tall in a view 600 tall, yMax is 1400 plus margin.height. It never goes
		// below the margin.
		this.yMax = Mathf.Max(num2 - num - inRect.height, 0f) + margin.height;
		// X bounds are mirrored: xMin is zero or less, so the container moves left to show content
		// on the right.
		this.xMin = -Mathf.Max(num4 - num3 - inRect.width, 0f) - margin.x;
		this.xMax = 0f + margin.width;
		this.scrollX = 0f;
		this.scrollY = 0f;
		this.DoScroll(new Vector3(0f, 0f));
	}

	public void Clear(bool keepObject = false)
	{
		// With keepObject, children move up to this object before the container is destroyed. The
		// bounds are left unchanged.
		if (keepObject)
		{
			foreach (GameObject gameObject in global::GameExtention.GetChildren(this.ScrollObject.transform))
			{
				gameObject.transform.parent = this.ScrollObject.transform.parent;
			}
		}
		Vector3 localScale = this.ScrollObject.transform.localScale;
		UnityEngine.Object.Destroy(this.ScrollObject);
		this.ScrollObject = new GameObject();
		this.ScrollObject.name = "Scroll";
		this.ScrollObject.transform.parent = base.gameObject.transform;
		// The container is replaced, but its zoom scale is kept.
		this.ScrollObject.transform.localScale = localScale;
		this.scrollX = 0f;
		this.scrollY = 0f;
	}

	public GameObject[] ToArray()
	{
		return global::GameExtention.GetChildren(this.ScrollObject.transform);
	}

	public void setZoomMaxMin(float max, float min)
	{
		this.ZoomMaxSize = max;
		this.ZoomMinSize = min;
	}

	private void Zoom(float SizeTo)
	{
		float x = this.ScrollObject.transform.localScale.x;
		Vector3 localScale = this.ScrollObject.transform.localScale;
		localScale.x = SizeTo;
		localScale.y = SizeTo;
		this.ScrollObject.transform.localScale = localScale;
		Vector2 v = this.ScrollObject.transform.localPosition;
		// The position scales with zoom: going from scale 1 to 2 turns (100, 50) into (200, 100),
		// which ScrollToPosition then clamps.
		v.x = v.x * SizeTo / x;
		v.y = v.y * SizeTo / x;
		this.ScrollToPosition(v);
	}

	public void ZoomTo(float SizeTo)
	{
		if (SizeTo < this.ZoomMinSize)
		{
			SizeTo = this.ZoomMinSize;
		}
		if (SizeTo > this.ZoomMaxSize)
		{
			SizeTo = this.ZoomMaxSize;
		}
		this.Zoom(SizeTo);
	}

	public void ZoomBySpeed(float speed)
	{
		// Speed is a relative rate per second, with the frame time capped at 0.02 s. For example,
		// scale 1, speed 2 and 0.016 s give 1.032.
		float num = this.ScrollObject.transform.localScale.x + this.ScrollObject.transform.localScale.x * speed * Mathf.Min(Time.deltaTime, 0.02f);
		if (num < this.ZoomMinSize)
		{
			num = this.ZoomMinSize;
		}
		if (num > this.ZoomMaxSize)
		{
			num = this.ZoomMaxSize;
		}
		this.Zoom(num);
	}

	public void Zoom_Const(float value)
	{
		// The value is a fraction of the current scale, so 0.1 makes it 10 percent larger, within
		// the zoom limits.
		float num = this.ScrollObject.transform.localScale.x + this.ScrollObject.transform.localScale.x * value;
		if (num < this.ZoomMinSize)
		{
			num = this.ZoomMinSize;
		}
		if (num > this.ZoomMaxSize)
		{
			num = this.ZoomMaxSize;
		}
		this.Zoom(num);
	}

	public const float SCROLL_FACTOR = 1f;

	public bool Enabled = true;

	public GameObject ScrollObject;

	private KeyInput key;

	public float yMin;

	public float yMax;

	public float xMin;

	public float xMax;

	public float scrollX;

	public float scrollY;

	private Vector2 velocity;

	private Rect scrollInRect;

	private float ZoomMaxSize = 2f;

	private float ZoomMinSize = 0.4f;

	private Vector2 delta = Vector2.zero;

	private Vector2[] last5 = new Vector2[5];

	private int frameCount;
}
