/*
 * Plays the memory-stone reveal in a fixed chain driven by tween callbacks. StartAnimation runs
 * the spot and light tweens; when the light finishes, a white overlay fades in, the stone
 * background and touch sprite are shown behind it, and the overlay fades out. Then each text
 * object is faded and moved in. After EndCutIn the particles appear and one tap fades the parent
 * panel and calls the callback given to StartAnimation.
 */
using UnityEngine;

public class SephiMemoryStoneGet : MonoBehaviour {

    public GameObject m_StoneBG;
    public GameObject[] m_Str;
    public TweenPosition m_Light;
    public TweenAlpha m_Spot;
    public UITexture m_WhiteOut;
    public ParticleSystem m_Particle;
    public UISprite m_Touch;

    private EventDelegate m_CloseCallBack;
    private Texture2D white;
    private bool itTapOK = false;

    // Use this for initialization
	void Start () {
        // Builds a 2x2 white texture at runtime for the full-screen white overlay, which starts
        // invisible.
        white = new Texture2D(2, 2, TextureFormat.RGB24, false);
        white.SetPixels(0, 0, 2, 2, new Color[] { Color.white, Color.white, Color.white, Color.white });
        white.Apply();
        m_WhiteOut.mainTexture = white;
        m_WhiteOut.alpha=0;

	}

    void OnDestroy()
    {
        // The texture was created in code, so it is destroyed here rather than left with the
        // object.
        Destroy(white);
    }

    /// <summary>
    /// 非表示
    /// </summary>
    internal void Init()
    {
        foreach (var v in m_Str)
        {
            v.SetActive(false);
        }
        m_StoneBG.SetActive(false);
        m_Touch.enabled = false;
        // The touch sprite is also disabled, and only EndCutIn enables it again.
        m_Touch.gameObject.SetActive(false);
    }

    /// <summary>
    /// アニメーションの開始
    /// </summary>
    /// <param name="closeCallBack">演出の終了時に走る</param>
    internal void StartAnimation(EventDelegate closeCallBack)
    {
        itTapOK = false;
        m_CloseCallBack = closeCallBack;
        m_Spot.ResetToBeginning();
        m_Spot.enabled = true;
        m_Spot.gameObject.SetActive(true);
        m_Light.ResetToBeginning();
        m_Light.SetOnFinished(new EventDelegate(StartWhiteOut));
        m_Light.enabled = true;
        m_Light.gameObject.SetActive(true);
    }
    void StartWhiteOut()
    {
        NGUIHelper.AlphaStart(this.m_WhiteOut.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, new EventDelegate(this.StartWhiteIn), 0);
        m_WhiteOut.gameObject.SetActive(true);
    }
    void StartWhiteIn()
    {
        m_Light.gameObject.SetActive(false);
        m_Spot.gameObject.SetActive(false);
        m_StoneBG.SetActive(true);
        m_Touch.gameObject.SetActive(true);
        NGUIHelper.AlphaStart(this.m_WhiteOut.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(this.StartCutIn), 0);
    }
    void StartCutIn()
    {
        m_WhiteOut.gameObject.SetActive(false);
        foreach(var v in m_Str)
        {
            // Each text object needs both a TweenAlpha and a TweenPosition; both restart from
            // their start values each time.
            TweenAlpha _ta = v.GetComponent<TweenAlpha>();
            _ta.ResetToBeginning();
            _ta.enabled = true;
            TweenPosition _tf = v.GetComponent<TweenPosition>();
            _tf.ResetToBeginning();
            _tf.enabled = true;
            v.SetActive(true);
        }
    }

    public void EndCutIn()
    {
        m_Particle.gameObject.SetActive(true);
        // Taps are accepted only from this point until the first one.
        m_Touch.enabled = true;
        itTapOK = true;
    }
    public void TapDisplay()
    {
        if(itTapOK)
        {
            // Fades the parent panel and then calls the stored callback, once: later taps do
            // nothing.
            itTapOK = false;
            NGUIHelper.AlphaStart(this.transform.parent.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, m_CloseCallBack, 0);
        }
    }
}
