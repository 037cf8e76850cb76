/*
 * Turns the parsed tag atoms of one rich-text image into fields on an image node. A sprite atom
 * supplies size, atlas, frame names, frame interval, vertical alignment, fill type and two flags.
 * Event, position and depth atoms fill the click, placement and depth fields inherited from
 * UIRichNode. Atoms and their attributes are read in list order, so a key given twice keeps its
 * last value, except sprite names, which pile up as animation frames. Unknown atom names and keys
 * are skipped without any log.
 */
using UnityEngine;
using System.Collections.Generic;

//每个RichImage节点代表一个UIExFrameASprite的序列帧节点
public class UIRichImage : UIRichNode
{
    public string atlasName = string.Empty;     //图集名字
    /// <summary>
    /// Filled in attribute order by InitAttr, so the first sprite key becomes frame 0; nothing
    /// shown clears it, so calling InitAttr twice on one node appends a second set of frames.
    /// </summary>
    public List<string> spriteList = new List<string>();//序列帧的spriteName集合
    public float interval = 0.333f;             //一张图的播放时间
    public UIExFrameASprite.PlayStyle playStyle = UIExFrameASprite.PlayStyle.Loop;       //播放类型
    /// <summary>
    /// Declared here as well as in UIRichNode, so InitAttr writes this field and not the base one
    /// with its top default.
    /// </summary>
    public UIVAlign align;                      //垂直排列方式
    public UIBasicSprite.Type fillType;         //填充模式
    public bool ignoreBatch;                    //是否采用特殊包围盒，单个图片必须超过ATLAS_TEXTURE_SIZE

    public bool isgray;

    public UIRichImage() { }

    /// <summary>
    /// 读取该节点的所有属性
    /// </summary>
    public void InitAttr(BetterList<MiniHtmlParser.Atom> atomList)
    {
        // Set before the loop so the node is typed as an image even when the atom list is empty.
        richType = UIRichType.RichTypeImage;

        for (int i = 0, imax = atomList.size; i < imax; i++)
        {
            MiniHtmlParser.Atom atom = atomList[i];

            if (atom.atom_name == "sprite")
            {
                for (int j = 0; j < atom.attr_list.size; j++)
                {
                    if (atom.attr_list[j].key == "height")
                    {
                        // ParseInt logs through UIRichlabel.currentRichLabel and yields 0 on bad
                        // text, so a malformed size becomes 0 instead of an exception; a missing
                        // width or height also leaves 0.
                        height = ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "width")
                    {
                        width = ParseInt(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "atlas")
                    {
                        atlasName = atom.attr_list[j].value;
                    }
                    else if (atom.attr_list[j].key == "sprite")
                    {
                        spriteList.Add(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "interval")
                    {
                        interval = ParseFloat(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "align")
                    {
                        // A value other than top, bottom or center leaves align unchanged.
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
                    else if (atom.attr_list[j].key == "type")
                    {
                        // An unrecognised type value leaves fillType unchanged.
                        if (atom.attr_list[j].value == "simple")
                        {
                            fillType = UIBasicSprite.Type.Simple;
                        }
                        else if (atom.attr_list[j].value == "sliced")
                        {
                            fillType = UIBasicSprite.Type.Sliced;
                        }
                        else if (atom.attr_list[j].value == "tiled")
                        {
                            fillType = UIBasicSprite.Type.Tiled;
                        }
                        else if (atom.attr_list[j].value == "filled")
                        {
                            fillType = UIBasicSprite.Type.Filled;
                        }
                    }
                    else if (atom.attr_list[j].key == "ignoreBatch")
                    {
                        // bool.Parse accepts only true or false in any case, so a bad value here
                        // throws, unlike the numeric keys that log and fall back to 0.
                        ignoreBatch = bool.Parse(atom.attr_list[j].value);
                    }
                    else if (atom.attr_list[j].key == "isgray")
                    {
                        isgray = bool.Parse(atom.attr_list[j].value);
                    }
                }
            }
            else if (atom.atom_name == "event")
            {
                for(int j = 0 ; j < atom.attr_list.size ; j ++)
                {
                    if (atom.attr_list[j].key == "id")
                    {
                        // eventID keeps its -1 default unless an event atom carries an id key.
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
                // Set as soon as a position atom appears, even without x or y keys; coordinates
                // are read as integers and stored in the float vector.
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
                        // Only the first value key counts; the break keeps a repeated key from
                        // overriding it.
                        break;
                    }
                }
            }

        }
    }

}
