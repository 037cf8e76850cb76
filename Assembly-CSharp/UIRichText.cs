/*
 * Builds a text node from parsed tag atoms. Font, gradient, color and letter tweens, bold, italic,
 * underline, strike, shadow, stroke, background, event, position and depth atoms each set their
 * own fields, with later atoms overriding earlier ones. InitAttr then sets the height from the
 * font size and calls CalculateTextWidth, which measures the text and hands the node to its owning
 * label through AddNewTextNode. With a bitmap font, characters the font lacks are cut out into
 * separate nodes measured with the dynamic font, using Clone to copy the style. One tag may
 * therefore register several nodes, in text order. richLabel must be set before InitAttr runs.
 */
using UnityEngine;
using System.Collections.Generic;

//每个RichText节点代表一个文字节点，所有的属性都是当前节点的属性
public class UIRichText : UIRichNode
{
    public string text = string.Empty;      //当前需要显示的字符串
    public bool underLine;                  //下划线
    public bool stroke;                     //删除线
    public float offsetX;                   //特效文字的偏移
    public float offsetY;                   //特效文字的偏移

    public Color effectColor = Color.gray;  //特效颜色
    public Color color = Color.white;
    public UnityEngine.FontStyle fontStyle;
    public UILabel.Effect effectStyle;      //特效Style                      
    public int fontSize = 18;
    public string dynamicFontName = UILabel.DefaultFontName;    //Dynamic Font
    public string bitmapFontName = UILabel.DefaultFontName;     //BitmapFont

    public float effectSize = 6f;       //黑边厚度
    public float underlaySize = 1f;     //阴影厚度

    public string bgAtlas = string.Empty;                   //背景图片集
    public string bgSprite = string.Empty;                  //背景图片
    public int bgWidth = -1;                                //背景图Width
    public int bgHeight = -1;                               //背景图Height

    public bool useBitmap;                  //是否使用了bitmap字体
    public bool useShaderBold;              //是否使用了shader层面加粗
    public bool useGradient;                //是否采用了渐变色
    public Color topColor = Color.white;    //渐变色
    public Color bottomColor = Color.white;

    public bool tweenColor;                 //渐变色动画
    public float tweenColorDuration = 1f;
    public int tweenColorType;
    /// <summary>
    /// Filled only when a tweencolor atom lists at least two colors; otherwise it keeps its
    /// previous value.
    /// </summary>
    public Color[] tweenColorList;

    public bool tweenLetters;               //TweenLetters动画
    public float tweenLettersDuration = 1f;
    public float tweenLettersDelay;
    public TweenType tweenLettersType;      //旋转形态
    public UITweener.Style tweenLettersSl = UITweener.Style.PingPong;      //动画重放方式, 是否往复播放
    public TweenLetters.AnimationLetterOrder tweenLettersAlo = TweenLetters.AnimationLetterOrder.Random;    //方式
    public float tweenLettersOverlap = 0.5f;
    public bool tweenLettersRandomDurations;                   //随机delay
    public Vector2 tweenLettersRandomness = new Vector2(0.25f, 0.75f);     //随机系数
    public Vector2 tweenLettersOffsetRange = Vector2.zero;     //随机位置偏移幅度

    public Vector3 tweenLettersPos = Vector3.zero;
    public Vector3 tweenLettersRot = Vector3.zero;           //旋转终值
    public Vector3 tweenLettersScale = Vector3.zero;
    public float tweenLettersAlpha = 1f;

    /// <summary>
    /// Recomputed from both flags whenever a shadow or stroke atom appears, so the two tags combine
    /// in either order; shadow alone also maps to OutlineAndShadow.
    /// </summary>
    private UILabel.Effect GetFontStyle(bool isShadow, bool isOutline)
    {
        if (isShadow && isOutline)
        {
            return UILabel.Effect.OutlineAndShadow;
        }
        else if (isShadow)
        {
            return UILabel.Effect.OutlineAndShadow;
        }
        else if (isOutline)
        {
            return UILabel.Effect.Outline;
        }

        return UILabel.Effect.None;
    }

    /// <summary>
    /// 由html标签解析得来，遍历保存标签内的所有属性
    /// </summary>
    public void InitAttr(BetterList<MiniHtmlParser.Atom> atomList)
    {
        richType = UIRichType.RichTypeText;

        // Remember whether shadow and stroke atoms have been seen, so GetFontStyle can combine
        // them.
        int imax = atomList.size;
        bool hasShadow = false;
        bool hasOutLine = false;

        for (int i = 0; i < imax; i++)
        {
            MiniHtmlParser.Atom atom = atomList[i];

            if (atom.atom_name == "font")
            {
                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "color")
                    {
                        // Bad hex logs an error and yields opaque black.
                        color = GetColorFromString(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "size")
                    {
                        // fontSize also becomes the node height after the loop and drives the
                        // width measurement.
                        fontSize = ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "name")
                    {
                        dynamicFontName = atom.attr_list[j].value;
                    }
                    else if (atom.attr_list[j].key == "bitmap")
                    {
                        // A non-empty bitmap name sends CalculateTextWidth down the bitmap path.
                        bitmapFontName = atom.attr_list[j].value;
                    }
                    else if(atom.attr_list[j].key == "shaderBold")
                    {
                        useShaderBold = bool.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "align")
                    {
                        if (atom.attr_list[j].value == "top")
                        {
                            align = UIVAlign.UIAlign_AtTop;
                        }
                        else if (atom.attr_list[j].value == "bottom")
                        {
                            align = UIVAlign.UIAlign_AtBottom;
                        }
                        else if (atom.attr_list[j].value == "center")
                        {
                            align = UIVAlign.UIAlign_AtCenter;
                        }
                    }
                }
            }
            else if (atom.atom_name == "gradient")
            {
                // The atom alone turns the gradient on; top and bottom stay white unless given.
                useGradient = true;
                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "top")
                    {
                        topColor = GetColorFromString(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "bottom")
                    {
                        bottomColor = GetColorFromString(atom.attr_list[j].value);
                    }
                }
            }
            else if (atom.atom_name == "tweencolor")
            {
                // Collects every color key in order, so the tween list follows the tag's attribute
                // order.
                List<Color> colors = new List<Color>();

                tweenColor = true;

                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "druation")
                    {
                        // float.Parse throws on malformed text, unlike ParseFloat, which logs and
                        // returns 0; the same holds for the other float keys of tweenletter.
                        tweenColorDuration = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "type")
                    {
                        tweenColorType = ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "color")
                    {
                        colors.Add(GetColorFromString(atom.attr_list[j].value));
                    }
                }

                //检测颜色表是否合法
                if (colors.Count < 2)
                {
                    // Fewer than two colors cannot form a tween, so the flag is turned back off.
                    tweenColor = false;
                }
                else
                {
                    tweenColorList = colors.ToArray();
                }           
            }
            else if (atom.atom_name == "tweenletter")
            {
                tweenLetters = true;

                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if(atom.attr_list[j].key == "delay")
                    {
                        tweenLettersDelay = float.Parse(atom.attr_list[j].value);
                    }
                    if (atom.attr_list[j].key == "druation")
                    {
                        tweenLettersDuration = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "type")
                    {
                        // Integers are cast straight to the enums, so a number outside an enum's
                        // named values is stored as is.
                        tweenLettersType = (TweenType)ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "style")
                    {
                        tweenLettersSl = (UITweener.Style)ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "method")
                    {
                        tweenLettersAlo = (TweenLetters.AnimationLetterOrder)ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "overlap")
                    {
                        tweenLettersOverlap = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "randomness")
                    {
                        // Any nonzero integer turns random durations on.
                        tweenLettersRandomDurations = ParseInt(atom.attr_list[j].value) == 0 ? false : true;
                    }
                    else if (atom.attr_list[j].key == "randomx")
                    {
                        tweenLettersRandomness.x = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "randomy")
                    {
                        tweenLettersRandomness.y = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "rangex")
                    {
                        tweenLettersOffsetRange.x = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "rangey")
                    {
                        tweenLettersOffsetRange.y = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "posx")
                    {
                        tweenLettersPos.x = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "posy")
                    {
                        tweenLettersPos.y = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "rotx")
                    {
                        tweenLettersRot.x = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "roty")
                    {
                        tweenLettersRot.y = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "rotz")
                    {
                        tweenLettersRot.z = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "scalex")
                    {
                        tweenLettersScale.x = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "scaley")
                    {
                        tweenLettersScale.y = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "scalez")
                    {
                        tweenLettersScale.z = float.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "alpha")
                    {
                        tweenLettersAlpha = float.Parse(atom.attr_list[j].value);
                    }
                }                
            }
            else if (atom.atom_name == "i")
            {
                // b and i combine: both in either order give BoldAndItalic, and repeating one
                // changes nothing.
                if (fontStyle == FontStyle.Bold)
                    fontStyle = FontStyle.BoldAndItalic;
                else if (fontStyle == FontStyle.Normal)
                    fontStyle = FontStyle.Italic;
            }
            else if (atom.atom_name == "b")
            {
                if (fontStyle == FontStyle.Italic)
                    fontStyle = FontStyle.BoldAndItalic;
                else if (fontStyle == FontStyle.Normal)
                    fontStyle = FontStyle.Bold;
            }
            else if (atom.atom_name == "u")
            {
                underLine = true;
            }
            else if (atom.atom_name == "s")
            {
                stroke = true;
            }
            else if (atom.atom_name == "shadow")
            {
                hasShadow = true;
                // Set before the attributes are read; a later stroke atom's type key can still
                // replace it.
                effectStyle = GetFontStyle(hasShadow, hasOutLine);

                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "color")
                    {
                        effectColor = GetColorFromString(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "size")
                    {
                        // In a shadow atom, size sets underlaySize and stroke sets effectSize;
                        // effectColor is shared with the stroke atom, so the last color read wins.
                        underlaySize = ParseFloat(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "stroke")
                    {
                        effectSize = ParseFloat(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "offsetx")
                    {
                        offsetX = ParseFloat(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "offsety")
                    {
                        offsetY = ParseFloat(atom.attr_list[j].value);
                    }
                }
            }
            else if (atom.atom_name == "stroke")
            {
                hasOutLine = true;
                effectStyle = GetFontStyle(hasShadow, hasOutLine);

                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "color")
                    {
                        effectColor = GetColorFromString(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "size")
                    {
                        effectSize = ParseFloat(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "type")
                    {
                        // type picks the outline quality by threshold: below 8 Outline, 8-15
                        // Outline8, 16-31 Outline16, 32 and up Outline32; e.g. 20 gives Outline16.
                        // This overrides the combined effect set above.
                        int t = ParseInt(atom.attr_list[j].value);
                        UILabel.Effect e = UILabel.Effect.Outline;
                        if (t < 8)
                        {
                            e = UILabel.Effect.Outline;
                        }
                        else if (t < 16)
                        {
                            e = UILabel.Effect.Outline8;
                        }
                        else if (t < 32)
                        {
                            e = UILabel.Effect.Outline16;
                        }
                        else
                        {
                            e = UILabel.Effect.Outline32;
                        }

                        effectStyle = e;
                    }
                }
            }
            else if (atom.atom_name == "bg")
            {
                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "atlas")
                    {
                        // bgWidth and bgHeight keep -1 when the atom omits them.
                        bgAtlas = atom.attr_list[j].value;
                    }
                    else if (atom.attr_list[j].key == "sprite")
                    {
                        bgSprite = atom.attr_list[j].value;
                    }
                    else if (atom.attr_list[j].key == "width")
                    {
                        bgWidth = ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "height")
                    {
                        bgHeight = ParseInt(atom.attr_list[j].value);
                    }
                }
            }
            else if (atom.atom_name == "event")
            {
                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "id")
                    {
                        // eventID keeps -1 unless an id is given.
                        eventID = ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "param")
                    {
                        param = atom.attr_list[j].value;
                    }
                    else if (atom.attr_list[j].key == "scroll")
                    {
                        canScroll = bool.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "scale")
                    {
                        scale = bool.Parse(atom.attr_list[j].value);
                    }
                }
            }
            else if (atom.atom_name == "position")
            {
                // Set as soon as a position atom appears, even without x or y keys.
                this.hasPosition = true;
                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "x")
                    {
                        position.x = ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "y")
                    {
                        position.y = ParseInt(atom.attr_list[j].value);
                    }
                }
            }
            else if (atom.atom_name == "depth")
            {
                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "value")
                    {
                        depth = ParseInt(atom.attr_list[j].value);
                        break;
                    }
                }
            }
        }

        height = fontSize;      //节点的高度继承自字体大小,不代表字符的真实高度

        //如果这个节点使用的是DynamicFont，则预先计算一遍这段文字的宽度并返回，否则返回没有计算过的
        //但是为了宽度的一致性，图片节点会修正宽度
        CalculateTextWidth();
    }

    /// <summary>
    /// One entry per measured character; glyphs the dynamic font lacks add 0, and in the bitmap
    /// path only characters before a split are recorded on this node.
    /// </summary>
    public List<float> textSizeList;        //每个字符的宽度记录表
    /// <summary>
    /// 预先计算好Text的宽度
    /// </summary>
    void CalculateTextWidth()
    {
        // An empty bitmap font name selects the dynamic font path; the missing-glyph clones below
        // are routed here by clearing that name.
        if (string.IsNullOrEmpty(bitmapFontName))
        {
            if (textSizeList == null)
                textSizeList = new List<float>();

            //获取到trueTypeFont
            Font font = UILabel.GetDynamicFont(dynamicFontName);
            if (font != null)
            {
                // pixelSizeAdjustment converts between screen pixels and the size glyphs are
                // requested at; e.g. fontSize 18 with ratio 1.5 requests size 12, and a glyph 8
                // wide at that size counts as 12 toward the width.
                float ratio = richLabel.root.pixelSizeAdjustment;
                //去除缩放系数，计算出最初在导入字库时候的大小进而计算出真实的宽度
                int normalizedSize = Mathf.RoundToInt(fontSize / ratio);

                // Glyphs must be requested into the font texture before GetCharacterInfo can
                // report them.
                font.RequestCharactersInTexture(text, normalizedSize, fontStyle);
                CharacterInfo info;

                int length = text.Length;
                float thisStep;

                char ch = '\n';
                float widthTemp = 0f;
                for (int i = 0; i < length; i++)
                {
                    ch = text[i];

                    if (font.GetCharacterInfo(ch, out info, normalizedSize, fontStyle))
                    {
                        //getCharacterInfo会根据传入的字号选取合适的情况下的字符宽度和高度，因为选取的状态并不是精准的
                        //所以会有微妙不同的小数，为了避免字符键产生微妙的间隔和覆盖，这里要做一个对齐
                        //微妙差异的原因是getCharacterInfo选取的时候匹配对应字号的字库时候，用的不是精准匹配，而是约等于匹配
                        thisStep = info.width * ratio;
                        textSizeList.Add(thisStep);
                        widthTemp += thisStep;
                    }
                    else
                    {
                        textSizeList.Add(0f);
                    }
                }

                // If the font cannot be loaded, width keeps its previous value and textSizeList
                // gets no entries, yet the node is still registered below.
                width = Mathf.RoundToInt(widthTemp);
            }

            useBitmap = false;      //有些时候字体资源会出错，保险起见防止出错的时候节点被错误渲染
            // Each piece of a split registers itself before the pieces after it, so the label
            // receives nodes in text order.
            richLabel.AddNewTextNode(this);
        }
        else
        {
            if (textSizeList == null)
                textSizeList = new List<float>();

            //获取到trueTypeFont
            Font dynamicFont = UILabel.GetDynamicFont(dynamicFontName);
            UIFont font = UILabel.GetSDFFont(bitmapFontName, false);

            // Both fonts are needed; if either is missing, width is 0 and the node is not passed
            // to AddNewTextNode.
            if (dynamicFont == null || font == null)
            {
                width = 0;
            }
            else
            {
                // Scale from the bitmap font's native size; e.g. fontSize 36 on a font with
                // default size 24 gives 1.5.
                float size = (float)fontSize / (float)font.defaultSize;

                float widthTemp = 0.0f;
                bool curWord = false;
                int curWordIndex = -1;

                // GetGlyphWidth reads these NGUIText statics, so they are set before the loop, and
                // they stay set after this method returns.
                NGUIText.bitmapFont = font;
                NGUIText.dynamicFont = null;

                //按照SD的思路根据缩放系数先计算出每个字符的情况并遍历文字节点上出现的所有文字
                NGUIText.currentLabelLossyScale = richLabel.transform.lossyScale.y;
                NGUIText.fontScale = size;

                int prev = 0;
                int cur = 0;
                float thisStep = 0f;
                for (int i = 0; i < text.Length; i++)
                {
                    cur = text[i];
                    // prev starts at 0 and passes the previous character for pair spacing; a width
                    // of 0 means the bitmap font has no glyph for cur, and such characters are not
                    // added to textSizeList.
                    thisStep = NGUIText.GetGlyphWidth(cur, prev);
                    prev = cur;

                    if (thisStep == 0.0f)
                    {
                        // A run of missing glyphs is remembered from its first index; further
                        // zero-width characters just extend it.
                        if (curWord)
                            continue;
                        curWord = true;
                        curWordIndex = i;
                    }
                    else
                    {
                        // The first drawable character after a run splits the node in three. E.g.
                        // for 'ab??cd' with both '?' missing, this node keeps 'ab', one clone
                        // takes '??' and measures it with the dynamic font, and another takes 'cd'
                        // and is processed again, splitting further if needed.
                        if (curWord)
                        {
                            //创建拦截节点
                            curWord = false;
                            // width covers only the characters before the run, which stay on this
                            // node.
                            width = Mathf.RoundToInt(widthTemp);

                            //很悲剧，这段代码是为了利用原有的计算图集中字符的长度而整理的
                            UIRichText unknowUiRichText = Clone();
                            // Clones are taken before depth is raised below, so both start at the
                            // original depth and with a copy of the full text, which is replaced
                            // at once.
                            unknowUiRichText.text = text.Substring(curWordIndex, i - curWordIndex);
                            unknowUiRichText.bitmapFontName = string.Empty;
                            if (UIHelper.openInterceptChar)
                                QLog.Log("[key path] InterceptChar {0}", unknowUiRichText.text);

                            //创建之后半段
                            UIRichText behindUiRichText = Clone();
                            behindUiRichText.text = text.Substring(i);

                            //修改本身的节点
                            if (curWordIndex > 0)
                            {
                                // Only when there is a prefix; if the text starts with a missing
                                // glyph, this node itself is never registered and only the clones
                                // are.
                                text = text.Substring(0, curWordIndex);
                                useBitmap = true;
                                depth++;
                                richLabel.AddNewTextNode(this);
                            }

                            //递归调用
                            unknowUiRichText.CalculateTextWidth();
                            // The prefix is already registered, so measuring the missing run and
                            // then the remainder keeps registrations in text order.
                            behindUiRichText.CalculateTextWidth();

                            //拦截后面的字符计算
                            return;
                        }
                        else
                        {
                            textSizeList.Add(thisStep);
                            widthTemp += thisStep;
                        }
                    }
                }

                // A run that reaches the end of the text has no remainder, so only the prefix and
                // the missing-glyph clone are produced.
                if(curWord)
                {
                    //创建拦截节点
                    curWord = false;
                    width = Mathf.RoundToInt(widthTemp);

                    //很悲剧，这段代码是为了利用原有的计算图集中字符的长度而整理的
                    UIRichText unknowUiRichText = Clone();
                    unknowUiRichText.text = text.Substring(curWordIndex);
                    unknowUiRichText.bitmapFontName = string.Empty;
                    if (UIHelper.openInterceptChar)
                        QLog.Log("[key path] InterceptChar {0}", unknowUiRichText.text);

                    //修改本身的节点
                    if (curWordIndex > 0)
                    {
                        depth++;
                        text = text.Substring(0, curWordIndex);
                        useBitmap = true;
                        richLabel.AddNewTextNode(this);
                    }

                    //递归调用
                    unknowUiRichText.CalculateTextWidth();

                    //拦截后面字符的计算
                    return;
                }

                // Reached only when every character has a glyph in the bitmap font.
                width = Mathf.RoundToInt(widthTemp);

                depth++;        //由于UILabel中会使用额外的mesh来显示EffectStyle形式的字符,所以为了避免深度覆盖这里要增加一个深度
                useBitmap = true;
                richLabel.AddNewTextNode(this);
            }
        }
    }

    /// <summary>
    /// 重复利用的深拷贝接口
    /// </summary>
    private UIRichText Clone()
    {
        // Copies every style, layout and event field, so a split piece looks and behaves like the
        // original; tweenColorList is an array and stays shared, while textSizeList is not copied,
        // so each clone builds its own list when measured.
        UIRichText ret = new UIRichText()
        {
            fontStyle = fontStyle,
            text = text,
            effectColor = effectColor,
            color = color,
            effectStyle = effectStyle,
            fontSize = fontSize,
            dynamicFontName = dynamicFontName,
            bitmapFontName = bitmapFontName,
            effectSize = effectSize,
            underlaySize = underlaySize,
            offsetX = offsetX,
            offsetY = offsetY,

            stroke = stroke,
            underLine = underLine,
            bgAtlas = bgAtlas,
            bgSprite = bgSprite,
            bgWidth = bgWidth,
            bgHeight = bgHeight,
            useBitmap = useBitmap,

            width = width,
            height = height,
            richType = richType,
            richLabel = richLabel,
            align = align,

            eventID = eventID,
            canScroll = canScroll,
            scale = scale,
            param = param,
            hasPosition = hasPosition,
            position = position,

            depth = depth,

            useShaderBold = useShaderBold,
            useGradient = useGradient,
            topColor = topColor,
            bottomColor = bottomColor,

            tweenColor = tweenColor,
            tweenColorDuration = tweenColorDuration,
            tweenColorType = tweenColorType,
            tweenColorList = tweenColorList,

            tweenLetters = tweenLetters,
            tweenLettersDelay = tweenLettersDelay,
            tweenLettersDuration = tweenLettersDuration,
            tweenLettersType = tweenLettersType,
            tweenLettersSl = tweenLettersSl,
            tweenLettersAlo = tweenLettersAlo,
            tweenLettersOverlap = tweenLettersOverlap,
            tweenLettersRandomDurations = tweenLettersRandomDurations,
            tweenLettersRandomness = tweenLettersRandomness,
            tweenLettersOffsetRange = tweenLettersOffsetRange,
            tweenLettersPos = tweenLettersPos,
            tweenLettersRot = tweenLettersRot,
            tweenLettersScale = tweenLettersScale,
            tweenLettersAlpha = tweenLettersAlpha,
        };

        return ret;
    }
}
