/*
 * Runs a moving trail effect that plays an animation clip picked by id and turns to face the way
 * it travels. set hides every child, then starts the clip either at once, showing memoryStone with
 * its alpha tween restarted, or after a delay of 0.1 s per id with memoryStone hidden. Update
 * samples position to re-aim the rotation. Once the clip stops, Update turns off emission on child
 * particle systems, runs the callback given to set, and raises isEnd half a second later.
 */
using UnityEngine;

public class EffectMemoryStone : MonoBehaviour {

    public TrailRenderer m_Trail;
    public int m_Queue;
    public GameObject memoryStone;
    public GameObject memoryPower;

    [HideInInspector]
    public bool isEnd = false;

    //演出が終わった時の終わりはじめの砂岩と移動完了時のみ
    private System.Action m_EndAnimation = null;

    private Animation m_Animation;

    /// <summary>
    /// The heading is recomputed only after the object has moved farther than this from old_pos, so
    /// short moves keep the last angle.
    /// </summary>
    public float checkDistance =  1.0f;
    private Vector3 old_pos;
    private bool isStartAnimation;
    private int id;
    /// <summary>
    /// The initial -30 is the z rotation that Start applies before any movement has been measured.
    /// </summary>
    private float angle = -30;

    private bool isMemoryStone = false;

    // Use this for initialization
    void Start()
    {
        this.transform.eulerAngles = new Vector3(0,0,angle);
        m_Trail.material.renderQueue = m_Queue;
        m_Trail.sortingLayerName = "Default";
        m_Trail.sortingOrder = 1;
    }

    // Update is called once per frame
    void Update()
    {
        float dis =Vector3.Distance(old_pos, this.transform.position);
        if(dis >  checkDistance)
        {
            angle = GetAim(old_pos, this.transform.position);
            // The -30 offset matches the rest rotation from Start; for example, motion straight
            // along +x gives an aim of 0, so z becomes -30.
            this.transform.eulerAngles = new Vector3(0, 0, angle-30);
            old_pos = this.transform.position;
        }

        if (isStartAnimation)
        {
            // m_Animation is assigned in the same start methods that set isStartAnimation, so it
            // is never read before assignment here.
            if (m_Animation.isPlaying == false)
            {
                isStartAnimation = false;
                foreach (Transform child in this.transform)
                {
                    ParticleSystem ps = child.GetComponent<ParticleSystem>();
                    if (ps)
                    {
                        ps.enableEmission = false;
                    }
                }

                if (m_EndAnimation != null)
                {
                    m_EndAnimation();
                }

                // isEnd becomes true 0.5 s after emission stops, not at the moment the clip ends.
                Invoke("DelayAnimationEnd", 0.5f);
            }
        }
    }
 
    /// <summary>
    /// Returns the direction from p1 to p2 in degrees, in the range -180 to 180; for example, (0,0)
    /// to (1,1) gives 45. Vector3 arguments convert implicitly and lose z.
    /// </summary>
    public float GetAim(Vector2 p1, Vector2 p2)
    {
        float dx = p2.x - p1.x;
        float dy = p2.y - p1.y;
        float rad = Mathf.Atan2(dy, dx); // 標的への方向を算出
        return rad * Mathf.Rad2Deg; // ラジアン角から度数法の角度に変換して返す

    }

    /// <summary>
    /// id selects the clip "memoryStone"+id and, on the delayed path, the wait; for example, id 3
    /// starts after 0.3 s. Children are hidden first so nothing shows before the start.
    /// </summary>
    internal void set(int i , System.Action action = null , bool _isMemoryStone = false)
    {
        this.id = i;

        this.isMemoryStone = _isMemoryStone;

        this.m_EndAnimation = action;

        foreach (Transform child in this.transform)
        {
            child.gameObject.SetActive(false);
        }

        if (isMemoryStone) 
        {
            StoneAnimationStart();	
		}
		else 
		{
			Invoke("DelayAnimationStart", 0.1f * i);
		}

    }

    private void StoneAnimationStart()
    {
        var ta = memoryStone.GetComponent<TweenAlpha>();

        ta.ResetToBeginning();

        ta.enabled = true;

        memoryStone.SetActive(true);

        MoveAnimationStart();
    }

    private void MoveAnimationStart()
    {
        m_Animation = this.GetComponent<Animation>();

        // PlayQueued waits for any clip already playing on this Animation instead of cutting it
        // off.
        m_Animation.PlayQueued("memoryStone" + id);

        foreach (Transform child in this.transform)
        {
            child.gameObject.SetActive(true);
        }

        // On this path memoryPower is hidden after all children are shown, while
        // DelayAnimationStart hides memoryStone instead.
        memoryPower.SetActive(false);

        isStartAnimation =  true;

        isEnd = false;

        // old_pos is reset to the start point so the first heading is not measured from where an
        // earlier run ended.
        old_pos = this.transform.position;
    }

    private void DelayAnimationStart()
    {
		m_Animation = this.GetComponent<Animation>();

		m_Animation.PlayQueued("memoryStone" + id);
		
		foreach (Transform child in this.transform)
		{
			child.gameObject.SetActive(true);
		}

		memoryStone.SetActive(false);

		isStartAnimation = true;

		this.isEnd = false;
        
        old_pos = this.transform.position;
    }

    private void DelayAnimationEnd()
    {
        this.isEnd = true;
    }
}
