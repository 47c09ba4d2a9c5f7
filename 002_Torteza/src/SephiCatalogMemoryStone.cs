/*
 * Animates a memory-stone point meter. setData reads the earned points, the final total, the meter
 * goal and any stone count from a dictionary, and places the meter at the total before the gain.
 * countUPStart then lets Update raise the value each frame until it reaches the total, after which
 * the earned-points label fades in; startOneUp shows the stone gain.
 */
using UnityEngine;
using System.Collections;

public class SephiCatalogMemoryStone : MonoBehaviour {

    public UILabel m_GetPointLabel;
    public TweenAlpha m_GetPointTweenAlpha;
    public UISprite m_Mater;
    public UILabel m_OneUp;
    public TweenPosition m_OneUpTweenPosition;
    public TweenAlpha m_OneUpTweenAlpha;
    public ParticleSystem m_Heart;
    public float countUpTime = 0.5f;
    public bool isStartCountUp { get; private set; }
    public bool isStoneGet { get; private set; }

   
    private float countUp;
    private float nowPoint;
    private int maxPoint;
    private int getPoint;
    private int materMaxPoint;

    void Awake()
    {
        m_GetPointLabel.gameObject.SetActive(false);
        m_OneUp.gameObject.SetActive(false);
    }

	// Update is called once per frame
	void Update () {
        if(isStartCountUp)
        {
            nowPoint += countUp;
            if (nowPoint >= maxPoint)
            {
                nowPoint = maxPoint;

                isStartCountUp = false;
                
                startPointDisp();
            }
            // The meter shows only the part within the current goal: with realPt 130, sum 50 and
            // goal 100 it starts at 80 (0.8) and ends at 130 (0.3).
            m_Mater.fillAmount = (nowPoint % materMaxPoint)/materMaxPoint;
        }
	}

    void startPointDisp()
    {
        m_GetPointLabel.gameObject.SetActive(true);
        m_GetPointTweenAlpha.ResetToBeginning();
        m_GetPointTweenAlpha.enabled = true;
    }

    public void startOneUp()
    {
        m_OneUp.gameObject.SetActive(true);
        m_OneUpTweenAlpha.ResetToBeginning();
        m_OneUpTweenAlpha.enabled = true;

        m_OneUpTweenPosition.ResetToBeginning();
        m_OneUpTweenPosition.enabled = true;
    }

    internal void setData(System.Collections.IDictionary dictionary)
    {
        int getPoint = System.Convert.ToInt32(dictionary["sum"]);
        int totalPoint = System.Convert.ToInt32(dictionary["pt"]);
        int materGoal = System.Convert.ToInt32(dictionary["goal"]);
        maxPoint = System.Convert.ToInt32(dictionary["realPt"]);
        // The count-up starts this far below the final total, so it covers exactly the earned
        // points.
        nowPoint = maxPoint - getPoint;
        this.getPoint = getPoint;
        materMaxPoint = materGoal;
        m_Mater.fillAmount = (nowPoint % materGoal) / materGoal;

        m_GetPointLabel.text = "+" + getPoint.ToString();
        if(System.Convert.ToInt32(dictionary["getStone"]) > 0)
        {
            m_OneUp.text = "+" + System.Convert.ToInt32(dictionary["getStone"]);
            // Once set, isStoneGet stays true on this object; nothing here clears it.
            isStoneGet = true;
        }
    }

    public void countUPStart()
    {
        // Sets the per-frame step so the gain takes about countUpTime seconds at the target frame
        // rate: 60 points at 60 fps over 0.5 s gives 2 points per frame over 30 frames. setData
        // must run first.
        countUp = this.getPoint / (Application.targetFrameRate * countUpTime);
        isStartCountUp = true;
    }
}
