/*
 * Shows the collection card count and sizes three star rows from its digits. Thousands set the
 * big-star width, hundreds set a centred row, and tens move the small-star anchor. Anchors are
 * refreshed at the end so the new offsets take effect.
 */
using UnityEngine;

public class SephiCatalogCollection : MonoBehaviour
{
    const int BIG_STAR_WIDHT = 53;
    const int SMALL_STAR_WIDHT = 48;

    public UIScrollView scrollView;
    public UIGrid grid;
    public UILabel cardNum;
    public UISprite star10;
    public UISprite star100;
    public UISprite star1000;

    internal void setCardNum(int p)
    {
        cardNum.text = p.ToString();

        // For example, p = 1234 gives 1 big star, 2 hundred-stars and 3 ten-stars.
        int star1000s = p / 1000;
        int star100s = p % 1000 / 100;
        int star10s = p % 100 / 10;

        // With 3 tens the right anchor becomes -480 + 48 × 3 = -336.
        star10.rightAnchor.absolute = -480 + SMALL_STAR_WIDHT * star10s;
        if (star100s > 0) {
            star100.bottomAnchor.absolute = -46;
            star100.topAnchor.absolute = 0;
            // The symmetric offsets centre the row at 48 units per star. For example, 2 stars span
            // -48 to 48.
            star100.leftAnchor.absolute = -24 * star100s;
            star100.rightAnchor.absolute = 24 * star100s;
        } else {
            star100.bottomAnchor.absolute = 0;
            star100.topAnchor.absolute = 0;
        }
        star1000.width = star1000s * BIG_STAR_WIDHT;
        star1000.bottomAnchor.absolute = -50;
        star1000.topAnchor.absolute = 0; 

        star1000.UpdateAnchors();
        star100.UpdateAnchors();
        star10.UpdateAnchors();
    }
}
