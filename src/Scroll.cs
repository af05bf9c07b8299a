/*
 * Scrolls content by moving a container GameObject kept under this object, whose position is the
 * clamped scrollX and scrollY. Drag input arrives through the KeyInput component added in Awake,
 * and touch flicks add inertia that Update applies and decays each frame. Add attaches content,
 * bounds are set directly or derived by SetAutoBounds from the container's renderers, and Clear
 * replaces the container. Input deltas are scaled to a 1280-wide reference width.
 */
using UnityEngine;

public class Scroll : MonoBehaviour {
    private Scroll()
    {
    }

    public const float SCROLL_FACTOR = 1.0f;
    public GameObject ScrollObject = null;
    KeyInput key;
    public bool Enabled = true;
    public float yMin = 0;
    public float yMax = 0;
    public float xMin = 0;
    public float xMax = 0;
    public float scrollX = 0;
    public float scrollY = 0;
    Vector2 delta = Vector2.zero;
    /// <summary>
    /// The container goes away together with this component.
    /// </summary>
    void OnDestroy()
    {
        Destroy(ScrollObject);
    }

    void Awake()
    {
        // Input deltas are in screen pixels, and dividing by width/1280 maps them to the 1280-wide
        // layout. On a 640 px screen a 10 px drag moves 20 units.
        float factor = Screen.width / 1280f;
        ScrollObject = new GameObject();
        ScrollObject.name = "Scroll";

        key = this.gameObject.AddComponent<KeyInput>();
        // DoScroll subtracts its argument, so the negated delta makes the content follow the drag.
        // factor is captured once in Awake.
        key.OnScroll = (cur, delta) =>
        {
            DoScroll(new Vector3(-delta.x / factor, -delta.y / factor));
        };
        key.DisableInputFunction();
        key.ScrollInput = true;
    }

    // Use this for initialization
    void Start()
    {
        // Parenting happens in Start, after Awake has created the container.
        ScrollObject.transform.parent = this.gameObject.transform;
    }

    // Update is called once per frame
    Vector2 velocity;
    void Update()
    {
        // While scrolling is disabled, inertia is dropped so motion does not resume when it is
        // re-enabled.
        if (!Enabled || !key.ScrollInput)
        {
            velocity = Vector2.zero;
        }

        // DoScroll(-velocity) adds velocity to the scroll position each frame, and the velocity
        // then decays by 1.05 per frame and stops below 1. A velocity of 20 runs about 62 frames.
        DoScroll(-velocity);
        velocity /= 1.05f;
        if (velocity.magnitude < 1)
        {
            velocity = Vector2.zero;
        }

        //画面外に行ってたら戻す
        if (velocity != Vector2.zero)
        {
            DoScroll(Vector2.zero);
        }

        if (Input.touchCount > 0)
        {
            Touch touch = Input.touches[0];

            Vector3 tmp = touch.deltaPosition;
            tmp *= 1280f / Screen.width;

            // last5 is a ring buffer of the latest five touch deltas, with the slot chosen by
            // frameCount modulo 5.
            last5[frameCount % 5] = tmp;
            frameCount++;

            Vector2 v = Vector2.zero;
            if (last5.Length == 5)
            {
                // Blends the five deltas by repeated halfway interpolation in array order, which
                // weighs the higher slots more. Slot order is not frame order once the buffer
                // wraps.
                v = last5[0];
                for (int i = 0; i < 5; i++)
                {
                    v = Vector2.LerpUnclamped(v, last5[i], 0.5f);
                }
            }

            // A release faster than 3 times the screen scale factor, which is 6 on a 640 px
            // screen, starts a flick. A resting finger halves the inertia each frame, and dragging
            // cancels it.
            if (touch.phase == TouchPhase.Ended && v.magnitude > 3 * (1280f / Screen.width))
            {
                velocity = v;
            }
            else if (touch.phase == TouchPhase.Stationary && velocity != Vector2.zero)
            {
                velocity /= 2;
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                velocity = Vector2.zero;
            }
        }
    }

    /* ここから外部関数 */
    public void Add(GameObject obj)
    {
        // Children move with the container. InitialPos records the sprite's position at the moment
        // it is added, and CenterToObject later uses it.
        obj.transform.parent = ScrollObject.transform;
        SpriteBase s;
        if (s = obj.GetComponent<SpriteBase>())
        {
            s.InitialPos = GameExtention.Pos2(s.gameObject, s.transform.position);
        }
    }

    public void Add(SpriteBase spr)
    {
        Add(spr.gameObject);
    }

    Vector2[] last5 = new Vector2[5];
    int frameCount = 0;

    public void DoScroll(Vector3 v)
    {
        if (!Enabled || !key.ScrollInput)
        {
            return;
        }

        // Moving by v lowers the scroll values by v, then each axis is clamped, minimum first and
        // maximum second, so if a minimum exceeds its maximum the maximum wins.
        scrollY -= v.y;
        scrollX -= v.x;

        if (yMin > scrollY)
        {
            scrollY = yMin;
        }
        if (yMax < scrollY)
        {
            scrollY = yMax;
        }
        if (xMin > scrollX)
        {
            scrollX = xMin;
        }
        if (xMax < scrollX)
        {
            scrollX = xMax;
        }

        // The container's world position is set straight from the clamped scroll values.
        ScrollObject.transform.position = new Vector3(scrollX, scrollY);
    }

    //遊び含めジャンプ
    public void ScrollToPosition(Vector2 v)
    {
        // Sets the target, then DoScroll clamps it and moves the container, though DoScroll does
        // nothing while disabled.
        scrollX = v.x;
        scrollY = v.y;
        DoScroll(Vector3.zero);
        velocity = Vector2.zero;
    }

    //移動
    public void CenterToObject(SpriteBase obj)
    {
        // Aims the object's center, taken as InitialPos plus half its size, at the center of the
        // rect last given to SetAutoBounds. x is negated to match the negative x scroll range.
        Vector2 v = obj.InitialPos + new Vector2(obj.Width(), obj.Height()) / 2f - (Vector2)scrollInRect.center;
        scrollY = v.y;
        scrollX = -v.x;
        DoScroll(Vector3.zero);
        velocity = Vector2.zero;
    }

    Rect scrollInRect;
    public void SetScrollBounds(float yMin, float yMax, float xMin = float.MaxValue, float xMax = float.MinValue)
    {
        // Only stores the limits; the container is clamped to them at the next DoScroll.
        this.yMin = yMin;
        this.yMax = yMax;
        this.xMax = xMax;
        this.xMin = xMin;
    }

    public void SetAutoBounds(Rect inRect = new Rect(), Rect margin = new Rect())
    {
        scrollInRect = inRect;
        // Starting from the opposite extremes lets the first renderer set every bound. Inactive
        // children are included.
        float yMin = float.MaxValue;
        float yMax = float.MinValue;
        float xMin = float.MaxValue;
        float xMax = float.MinValue;

        Renderer[] renderers = ScrollObject.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers)
        {
            if (r != null)
            {
                if (xMin > r.bounds.min.x)
                {
                    xMin = r.bounds.min.x;
                }
                if (xMax < r.bounds.max.x)
                {
                    xMax = r.bounds.max.x;
                }

                if (yMin > r.bounds.min.y)
                {
                    yMin = r.bounds.min.y;
                }
                if (yMax < r.bounds.max.y)
                {
                    yMax = r.bounds.max.y;
                }
            }
        }
        Debug.Log("Bounds" + xMin + "," + xMax + "," + yMin + "," + yMax);

        float w = inRect.width;
        this.yMin = 0 - margin.y;
        // The vertical range is the overflow of content height over the rect, at least 0, so
        // content 1500 high in a 720 rect allows 0 to 780. margin.y widens it below and
        // margin.height above.
        this.yMax = Mathf.Max(yMax - yMin - inRect.height, 0) + margin.height;
        // X scrolls into negative positions, so xMin is the negated overflow; for content 2000 wide
        // in a 1280 rect, it is -720 - margin.x.
        this.xMin = -Mathf.Max(xMax - xMin - w, 0) - margin.x;
        this.xMax = 0 + margin.width;

        // Resets to the origin and re-clamps, moving the container there.
        scrollX = 0;
        scrollY = 0;
        DoScroll(Vector3.zero);
    }

    public void Clear(bool keepObject = false)
    {
        // With keepObject the children are first moved under this object so they survive the
        // container's destruction; otherwise they are destroyed with it.
        if (keepObject)
        {
            GameObject[] os = ScrollObject.transform.GetChildren();
            foreach (GameObject o in os)
            {
                o.transform.parent = ScrollObject.transform.parent;
            }
        }
        // Destroy takes effect at the end of the frame, while the new container replaces the
        // reference at once.
        Destroy(ScrollObject);
        ScrollObject = new GameObject();
        ScrollObject.name = "Scroll";
        ScrollObject.transform.parent = this.gameObject.transform;

        scrollX = 0;
        scrollY = 0;
    }

    public GameObject[] ToArray()
    {
        // Returns only the children of the current container.
        return ScrollObject.transform.GetChildren();
    }
}
