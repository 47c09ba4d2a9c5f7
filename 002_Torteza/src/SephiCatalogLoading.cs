using UnityEngine;

/// <summary>
/// Hides or shows the loading indicator. A request made before Start is held until Start runs.
/// </summary>
public class SephiCatalogLoading : MonoBehaviour {
    private const float ANIMTION_SECONDS = 0.6f;
    private bool isStarted = false;
    private bool isAutoStart = false;

    // Use this for initialization
    void Start()
    {
        isStarted = true;
        if (isAutoStart)
        {
            SetVisible(true);
        }
        else
        {
            SetVisible(false);
        }
    }
  
    /**
	* @brief ロードを表示・非表示
	* @param v ロードを表示する場合はtrue
	*/
    public void SetVisible(bool v)
    {
        if (!isStarted)
        {
            // The last request made before Start is held: Start then shows or hides the
            // indicator as it asked.
            isAutoStart = v;
            return;
        }
        if (v)
        {
            gameObject.SetActive(true);
            StartAnimation();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    void StartAnimation()
    {
        Animator anim = GetComponent<Animator>();
        if (anim != null)
        {
            anim.Play("CatalogLoading");
        }
    }
}
