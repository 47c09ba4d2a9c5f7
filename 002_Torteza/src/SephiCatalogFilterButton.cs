/*
 * Holds a numbered filter button's selected state, which starts as true. Selecting tints the
 * sprite, deselecting turns it gray, and Toggle flips the state through the same path.
 */
using UnityEngine;

public class SephiCatalogFilterButton : MonoBehaviour {

    public UISprite sprite;

    private int btnNumber;  // ボタン番号

    private bool selected = true;  // 選択中かどうか

    // 番号をセットする
    public void SetButtonNumber(int number) {
        btnNumber = number;
    }

    // 番号を返す
    public int GetButtonNumber() {
        return btnNumber;
    }

    // 選択中か
    public bool IsSelected() {
        return selected;
    }

    // 選択中状態をセットする
    // 見た目の更新
    public void SetSelected(bool b)
    {
        selected = b;
        if (sprite != null){
            if(selected)
            {
                // The state is stored even when no sprite is assigned. Only the tint is skipped in
                // that case.
                sprite.color = new Color(0.937254870f, 0.913725555f, 0.396078438f);
            }
            else
            {
                sprite.color = Color.gray;
            }
        }
    }

    public void Toggle()
    {
        SetSelected(!selected);
    }
}
