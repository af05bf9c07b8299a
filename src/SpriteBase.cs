/*
 * Base component for game sprites. It holds layout data, runs an optional callback each Update,
 * and advances a frame animation from FixedUpdate. Positions are given in 1280×720 screen
 * coordinates with the origin at the top left and y pointing down. setPos converts these to world
 * units centred on the screen, and setCenterPos first turns a centre point into a corner using
 * Size.
 */
using UnityEngine;

public class SpriteBase : MonoBehaviour
{
   
    public Vector2 InitialPos;
	public float Priority;

	public Vector2 Size;

    public Sprite[] Animation;
    /// <summary>
    /// Ticks per animation frame; a value of zero or less switches to the TimingArray mode, which
    /// still takes its sprites from Animation.
    /// </summary>
    public int AnimationInterval;
    public int[] TimingArray;
    public int CurrentFrame;

	public string ParentScene;

    public string ImageName;

    public System.Action OnUpdate;

    void Start()
    {
    }
    void Update()
    {
        if (OnUpdate != null)
        {
            OnUpdate();
        }
    }

    public void Scale(float value)
    {
        Scale(new Vector3(value, value, 1));
    }

    public void Scale(Vector3 value)
    {
        // The value passed on is multiplied by 100.
        gameObject.ScaleTo(value*100);
    }
	/// <summary>
	/// At the default 0.02 s fixed step, delta passes the 0.0333 threshold on every second call, so
	/// CurrentFrame rises 25 times a second. Resetting delta to zero drops any remainder.
	/// </summary>
	double delta; 
	void FixedUpdate()
    {
		delta += Time.fixedDeltaTime;
		if (delta < 0.33333/10) return;
		delta = 0;

        CurrentFrame++;
        if (Animation != null && GetComponent<SpriteRenderer>() != null && AnimationInterval > 0)
        {
            // Example: interval 3 with 4 sprites shows sprite 0 on frames 0–2 and sprite 1 on
            // frames 3–5, and frame 12 wraps back to sprite 0.
            GetComponent<SpriteRenderer>().sprite = Animation[((CurrentFrame / AnimationInterval) % Animation.Length)];
        }
        else if(TimingArray != null && TimingArray.Length > 0)
        {
            int sum =0;
            int progress = 0;
            for(int i = 0; i < TimingArray.Length; i++)
            {
                sum += TimingArray[i];
            }

            // Example: with {2, 3} the sum is 5, so remainders 0–2 pick sprite 0 and 3–4 pick
            // sprite 1; the inclusive comparison gives the first entry one extra tick.
            for(int i = 0; i < TimingArray.Length; i++)
            {
                progress += TimingArray[i];
                if(CurrentFrame % sum <= progress)
                {
                    GetComponent<SpriteRenderer>().sprite = Animation[i % Animation.Length];
                    break;
                }
            }

        }

    }

    public void SetAnimation(int interval, params string[] anim)
    {
        Animation = Game.NewFrameAnimation(anim);
        AnimationInterval = interval;
    }

	public float Width()
    {
		if(GetComponent<Renderer>())
        	return this.GetComponent<Renderer>().bounds.size.x;
		return 0;
    }

    public float Height()
    {
		if(GetComponent<Renderer>())
        	return this.GetComponent<Renderer>().bounds.size.y;
		return 0;
    }

    public float X
    {
        get
        {
            return this.gameObject.transform.position.x ;
        }
        set
        {
            Vector3 a = this.gameObject.transform.position;
            a.x = value;
            this.gameObject.transform.position = a;
        }
    }
    public float Y
    {
        get
        {
            return this.gameObject.transform.position.y ;
        }
        set
        {
            Vector3 a = this.gameObject.transform.position;
            a.y = value;
            this.gameObject.transform.position = a;
        }
    }

    public void setCenterPos(float x, float y)
    {
        setCenterPos(x, y, Vector2.one, false);
    }

    public void setCenterPos(float x, float y, Vector2 scale)
    {
        setCenterPos(x, y, scale, false);
    }

    public void setCenterPos(float x, float y, bool updateInitialPos)
    {
        setCenterPos(x, y, Vector2.one, updateInitialPos);
    }

    public void setCenterPos(float x, float y, Vector2 scale, bool updateInitialPos)
    {
        // Example: Size 200×100 centred at (640, 360) becomes the corner (540, 310), and that
        // corner, not the centre, is what InitialPos stores.
        x -= Size.x * scale.x / 2;
        y -= Size.y * scale.y / 2;
        setPos(x, y);

        if(updateInitialPos)
        {
            InitialPos.x = x;
            InitialPos.y = y;
        }
    }

    public void setPos(float x, float y, float scaleX = 1, float scaleY = 1)
    {
			if (gameObject.GetComponent<Renderer>() != null)
            {
	            // x shifts by -640 and adds half the rendered width, and y flips and shifts by 360
	            // minus half the height. A 100×50 sprite at (0, 0) lands at (-590, 335). Without a
	            // Renderer nothing moves.
	            gameObject.transform.position = new Vector3(x - 640 + this.Width() * scaleX / 2, -y + 360 - this.Height() * scaleY / 2, gameObject.transform.position.z);
            }
    }

    public void RestoreInitialPos()
    {
        this.transform.position = gameObject.Pos3(this.InitialPos.x, this.InitialPos.y);
    }
    void OnDestroy()
    {
        OnUpdate = null;
    }
}
