/*
 * Shared base for rich-text nodes: it holds size, alignment, click and placement fields. It also
 * gives subclasses number and color parsers that log through UIRichlabel.currentRichLabel and fall
 * back to 0 or opaque black instead of throwing.
 */
using UnityEngine;
using System.Text;

/// <summary>
/// 富文本节点的抽象父类
/// </summary>
public class UIRichNode
{
    public enum UIRichType
    {
        RichTypeNull = 0,   //不会被创建
        RichTypeText,
        RichTypeImage,
        RichTypeNewLine,
        RichTypeButton,     //不会被XML默认创建，只会由智能换行创建
    };

    public int width;                           //这个节点的宽度
    public int height;                          //这个节点的高度

    public UIVAlign align = UIVAlign.UIAlign_AtTop;     //在行为定义的高度上它的排列方式
    public UIRichType richType;                 //这个节点的类型
    public UIRichlabel richLabel;               //这个节点的父类控件

    public int eventID = -1;                     //事件的id
    public bool canScroll;                      //是否支持拖拽
    public bool scale;                          //是否支持缩放动画
    public string param = string.Empty;         //参数

    public bool hasPosition;                    //是否修改过dirty
    public Vector3 position = Vector3.zero;    //节点位置信息,如果这里填写了position,则信息会被立刻保存到richlabel的InfoPaper中

    public int depth = -1;                      //编辑器中给的深度信息

    /// <summary>
    /// Static buffer shared by all nodes and cleared at the start of each color parse.
    /// </summary>
    static StringBuilder mStringBuilder = new StringBuilder();

    protected int ParseInt(string text)
    {
        int result;
        // On failure the error names the label held in UIRichlabel.currentRichLabel, so that must
        // be set while attributes are parsed; the caller then gets 0.
        if(int.TryParse(text, out result))
        {
            return result;
        }
        QLog.LogError("[KeyPath] Richlabel parse int error, richlabel : {0}, text : {1}", UIRichlabel.currentRichLabel.PrintTransformPath(true), UIRichlabel.currentRichLabel.text);
        return 0;
    }

    protected float ParseFloat (string text)
    {
        float result;
        if (float.TryParse(text, out result))
        {
            return result;
        }
        QLog.LogError("[KeyPath] Richlabel parse float error, richlabel : {0}, text : {1}", UIRichlabel.currentRichLabel.PrintTransformPath(true), UIRichlabel.currentRichLabel.text);
        return 0;
    }

    /// <summary>
    /// 根据HTML标签里的颜色字符串解析出UNITY中的颜色,颜色字符串为十六进制表示，"FF0000"这种代表红色
    /// </summary>
    protected Color GetColorFromString(string s)
    {
        Color ret = new Color(0f, 0f, 0f, 1f);
        if (!CheckColorString(s))
        {
            QLog.LogError("[KeyPath] Richlabel parse color error, richlabel : {0}, text : {1}", UIRichlabel.currentRichLabel.PrintTransformPath(true), UIRichlabel.currentRichLabel.text);
            return ret;
        }

        // The first character is always dropped as the '#', matching CheckColorString, which also
        // skips it.
        mStringBuilder.Length = 0;
        mStringBuilder.Append(s, 1, s.Length - 1);      //截去最开始的'#'符号

        float oneOver255 = 0.003921569f;
        // Each pair of hex digits fills one channel in r, g, b, a order, scaled from 0-255 to 0-1;
        // '#FF0000' gives r 1, g 0, b 0 with alpha left at 1, while eight digits also set alpha.
        for (int i = 0, imax = mStringBuilder.Length / 2; i < imax; i++)
        {
            ret[i] = System.Convert.ToInt32(mStringBuilder.ToString(i * 2, 2), 16) * oneOver255;
        }

        return ret;
    }

    /// <summary>
    /// Accepts the string when every character after the first is a hex digit in either case.
    /// </summary>
    private bool CheckColorString(string str)
    {
        for (int i = 1, imax = str.Length; i < imax; i++)
        {
            char temp = str[i];
            if ((temp > '9' || temp < '0')
                && ((temp > 'F' || temp < 'A')
                    && (temp > 'f' || temp < 'a')))
            {
                return false;
            }
        }

        return true;
    }

}
