/*
 * Opens and closes a dialog panel with NGUI tweens. Open activates the object, plays the alpha
 * tweens of the open group and grows the height tween to the given height. PushCloseButton plays
 * the close-group alpha tweens and, when they finish, destroys the prefab copy that AddPrefab
 * placed inside the dialog.
 */
using UnityEngine;

public class SephiDialogBase : MonoBehaviour {
    [SerializeField]
    [Header("アニメーション")]
    public TweenHeight m_TweenHeight = null;
    private TweenAlpha[] m_TweenAlpha;
    private GameObject m_AddPrefab;

    public bool IsOpen { get; set; }

    void Awake()
    {
        m_TweenAlpha = gameObject.GetComponents<TweenAlpha>();
        UIPanel _p = gameObject.GetComponent<UIPanel>();
        // The panel starts fully transparent, so it appears only through the open tweens; the
        // object needs a UIPanel.
        _p.alpha = 0;
    }

    public void PushCloseButton()
    {
        StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(delAddPrefab));
        IsOpen = false;
    }

    private void delAddPrefab()
    {
        Destroy(m_AddPrefab);
        m_AddPrefab = null;
    }

    void StartTweenAlpha(int group, EventDelegate eventDelegate = null)
    {
        foreach (var _t in m_TweenAlpha)
        {
            if (_t.tweenGroup == group)
            {
                // The same delegate is attached to every tween in the group, so it runs once for
                // each matching tween that finishes.
                _t.SetOnFinished(eventDelegate);
                _t.ResetToBeginning();
                _t.enabled = true;
            }
        }
    }

    /// <summary>
    /// 開く
    /// </summary>
    internal void Open(int height, EventDelegate eventDelegate = null)
    {
        gameObject.SetActive(true);
        StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);
        m_TweenHeight.to = height;
        m_TweenHeight.SetOnFinished(eventDelegate);
        m_TweenHeight.ResetToBeginning();
        m_TweenHeight.enabled = true;
        IsOpen = true;
    }

    internal GameObject AddPrefab(GameObject gameObject)
    {
        // Here gameObject is the parameter, not this dialog's own object. Only the latest copy is
        // kept in m_AddPrefab, and that is the one destroyed on close.
        m_AddPrefab = GameObject.Instantiate(gameObject);
        m_AddPrefab.transform.parent = this.transform;
        m_AddPrefab.transform.localPosition = Vector3.zero;
        m_AddPrefab.transform.localScale = Vector3.one;
        return m_AddPrefab;
    }

    public GameObject GetAddPrefab()
    {
        return m_AddPrefab;
    }
}
