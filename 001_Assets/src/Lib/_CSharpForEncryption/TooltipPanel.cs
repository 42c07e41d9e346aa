/*
 * Fills a tooltip's header and message, then sizes both backgrounds to the message label's height
 * and repositions the header and message vertically to fit.
 */
using UnityEngine;

public class TooltipPanel : MenuPanel
{
    public void SetHeaderMessage(string header, string message)
    {
        transform.FindChild("Header/Label").GetComponent<UILabel>().text = header;
        
        UILabel label = transform.FindChild("Message/Label").GetComponent<UILabel>();
        label.text = message;

        // Example: a label height of 100 gives a message back of 140, a whole back of 200, the
        // header at y 75 and the message at y 50.
        float   lblSizeH = label.localSize.y;
        float   messageBackHeight = lblSizeH   + 40; // 40がフチ
        float   b_h = messageBackHeight + 60; // タイトル
        float   b_y1 = b_h / 2 - 25;
        float   b_y2 = b_h / 2 - 50;

        transform.FindChild("Message/Back").GetComponent<UISprite>().height = (int)messageBackHeight;
        transform.FindChild("Back").          GetComponent<UISprite>().height = (int)b_h;

        SoldanexVec.localY( transform.FindChild("Header"),  b_y1);
        SoldanexVec.localY( transform.FindChild("Message"), b_y2);
    }
    public Vector2 GetSize()
    {
        // Reflects the outer back as sized by the last SetHeaderMessage call.
        return transform.FindChild("Back").GetComponent<UISprite>().localSize;
    }
}
