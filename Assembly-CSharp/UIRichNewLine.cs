/*
 * Line-break node: InitAttr only sets its type and reads no attributes.
 */
using UnityEngine;

//每个换行节点只占一行
public class UIRichNewLine : UIRichNode
{
    public int height;  //换行节点的文字高度
    public int width;

    public UIRichNewLine() { }

    public void InitAttr(BetterList<MiniHtmlParser.Atom> atomList)
    {
        richType = UIRichType.RichTypeNewLine;
    }
}
