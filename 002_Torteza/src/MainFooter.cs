/*
 * Manages a footer panel of buttons: Init caches the panel and its child buttons and starts them
 * hidden and non-interactive, then setEnabled and SetActive toggle them.
 */
using UnityEngine;
using Torteza;
using UnityEngine.UI;

public class MainFooter
{
    const float ICON_WIDTH = 128f;
    const float ICON_HEIGHT = 109f;

    const float FOOTER_LINE_WIDTH = 640f;
    const float FOOTER_LINE_HEIGHT = 11f;
    const float FOOTER_ICON_NUM = 5f;

    GameObject panelFooter;
    Button[] buttonList;

    public static float GetFooterHeight()
    {
        // Heights scale with screen width, so at 640 pixels wide the line is 11 tall and each of
        // five 128-wide icons is 109 tall, giving 120.
        float lineHeight = (float)Screen.width * FOOTER_LINE_HEIGHT / FOOTER_LINE_WIDTH;
        float iconWidth = (float)Screen.width / FOOTER_ICON_NUM;
        float iconHeight = iconWidth * ICON_HEIGHT / ICON_WIDTH;

        return lineHeight + iconHeight;
    }

    public void Init(GameObject panel)
    {
        panelFooter = panel;
        buttonList = panelFooter.GetComponentsInChildren<Button>();

        // ボタン初期化
        setEnabled(false);
        SetActive(false);
    }

    public void setEnabled(bool enabled)
    {
		// Until the tutorial is finished, buttons stay non-interactive whatever is requested.
		if (!GameManager.isTutorialFinished)
		{
			enabled = false;
		}

        foreach (var button in buttonList)
        {
            button.interactable = enabled;
        }
    }

    public void SetActive(bool v = true)
    {
        NullObject._<GameObject>(panelFooter, o => o.SetActive(v));
    }

    public bool IsActive()
    {
        return panelFooter.activeSelf;
    }
}
