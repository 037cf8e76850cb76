/*
 * Tests the rich-text stack. MiniHtmlParser splits markup into text segments, each carrying its
 * stack of tags. UIRichlabel turns those segments into positioned child labels, sprites, clickable
 * event nodes and letter tweens, and it pools destroyed labels and falls back from bitmap SDF
 * fonts. Other tests cover UIDynamicAtlas packing of decoded WebP icons, HUDText curve animation,
 * SDF material helpers and UILine mesh fill. Most tests build a UI root, set text and run a frame
 * through EngineHost so layout happens before they assert. Lua callbacks append to a global log
 * that LuaLog reads back comma-joined.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RichTextTests : Scene
    {
        /// <summary>
        /// Flattens a segment to "text[tag.attr=value/innerTag]" so a whole parse can be compared
        /// as strings. Attributes keep source order, and a null text, as for a self-closing tag,
        /// prints as empty.
        /// </summary>
        static string Segment(MiniHtmlParser.Data d)
        {
            var tags = string.Join("/", d.atom_list.ToArray().Select(a => a.atom_name + string.Concat(a.attr_list.ToArray().Select(x => "." + x.key + "=" + x.value))));
            return (d.data ?? "") + "[" + tags + "]";
        }

        [Fact]
        public void ParserSplitsTextByNestedTagsAttributesAndSelfClosingTags()
        {
            var parser = new MiniHtmlParser();
            // Nested tags stack, so "ef" carries font and then b. A tag that is never closed, as
            // in "a<b>c", or a closing tag without its ">", as in "</s", leaves the whole input as
            // one plain text segment.
            var result = parser.Parse("ab<font color='#ff0000' size=\"20\">cd<b>ef</b></font><br/>gh").ToArray().Select(Segment).ToArray();
            Assert.Equal(new[] { "ab[]", "cd[font.color=#ff0000.size=20]", "ef[font.color=#ff0000.size=20/b]", "[br]", "gh[]" }, result);
            Assert.Equal(new[] { "a<b>c[]" }, parser.Parse("a<b>c").ToArray().Select(Segment).ToArray());
            Assert.Equal(new[] { "n<s>shut</s[]" }, parser.Parse("n<s>shut</s").ToArray().Select(Segment).ToArray());
        }

        /// <summary>
        /// Running one frame after Create lets the label lay out its children before the caller
        /// inspects them.
        /// </summary>
        UIRichlabel MakeLabel(string text, int width = 300, int height = 100)
        {
            var label = UIRichlabel.Create(MakeUIRoot(), text, width, height);
            EngineHost.RunFrame();
            return label;
        }

        /// <summary>
        /// Skips child labels with empty text, so only visible segments are counted.
        /// </summary>
        static UILabel[] Labels(UIRichlabel rich) { return rich.GetComponentsInChildren<UILabel>().Where(l => l.text.Length > 0).ToArray(); }

        [Fact]
        public void RichLabelRendersStyledChildLabelsPlacedByPivot()
        {
            // The label is 300 by 100, so its left edge is at -150 and its top at 50. "Hi" at size
            // 20 is 20 wide and is centred at x -140, y 40. The bold "Yo", 18 wide, starts where
            // Hi ends and is centred at -150 + 20 + 9. The b tag becomes NGUI [b] markup, and the
            // shadow tag sets OutlineAndShadow with its colour.
            var rich = MakeLabel("<font color='#ff0000' size='20'>Hi</font><b>Yo</b><shadow color='#00ff00'>S</shadow>");
            var labels = Labels(rich);
            Assert.Equal(new[] { "Hi", "[b]Yo[/b]", "S" }, labels.Select(l => l.text));
            Assert.Equal(Color.red, labels[0].color);
            Assert.Equal(20, labels[0].fontSize);
            Assert.Equal(20, labels[0].width);
            Assert.Equal(18, labels[1].width);
            Assert.Equal(UILabel.Effect.OutlineAndShadow, labels[2].effectStyle);
            Assert.Equal(Color.green, labels[2].effectColor);
            Assert.Equal(-150f + 10f, labels[0].transform.localPosition.x);
            Assert.Equal(50f - 10f, labels[0].transform.localPosition.y);
            Assert.Equal(-150f + 20f + 9f, labels[1].transform.localPosition.x);

            // A colour that is not valid hex falls back to black, and the text still renders.
            var bad = Labels(MakeLabel("<font color='#zz0000'>Q</font>"));
            Assert.Equal("Q", bad.Single().text);
            Assert.Equal(Color.black, bad[0].color);
        }

        [Fact]
        public void LongTextWrapsNewLinesBreakAndLayoutIsReported()
        {
            // onLayout logs width x height : line count. At width 100, eleven a's fill the first
            // line, the remaining three wrap together with " bbbb", and the br tag forces "cc"
            // onto a third line, reported as 99x54:3.
            StartLua("log = {} function onLayout(rl, w, h, n) table.insert(log, w .. 'x' .. h .. ':' .. n) end");
            var rich = UIRichlabel.Create(MakeUIRoot(), "", 100, 100);
            rich.layoutCallback = Fn("onLayout");
            rich.text = "aaaaaaaaaaaaaa bbbb<br>cc";
            EngineHost.RunFrame();
            var labels = Labels(rich);
            Assert.Equal(new[] { "aaaaaaaaaaa", "aaa bbbb", "cc" }, labels.Select(l => l.text));
            Assert.True(labels[1].transform.localPosition.y < labels[0].transform.localPosition.y);
            Assert.Equal("99x54:3", LuaLog());

            rich.lineInterval = 10;
            rich.align = UIHAlign.UIAlign_AtRight;
            rich.text = "ab\ncd";
            EngineHost.RunFrame();
            labels = Labels(rich);
            Assert.Equal(50f - 9f - 18f - 10f, labels[1].transform.localPosition.y);
            Assert.Equal(50f - 9f, labels[0].transform.localPosition.x);

            // isWordWrapEnabled is static, so it is switched back off right after the frame; with
            // it on, the break comes at the space and the space stays on the first line.
            UIRichlabel.isWordWrapEnabled = true;
            rich.text = "hello world again";
            EngineHost.RunFrame();
            UIRichlabel.isWordWrapEnabled = false;
            Assert.Equal(new[] { "hello world ", "again" }, Labels(rich).Select(l => l.text));

            // The position tag sets the child's local position outright, and the depth tag's 4 is
            // added to the label's own depth, giving rich.depth + 4 + 2 + 1.
            rich.text = "<position x='5' y='-7'><depth value='4'>here</depth></position>";
            EngineHost.RunFrame();
            var placed = Labels(rich).Single();
            Assert.Equal(new Vector3(5f, -7f, 0f), placed.transform.localPosition);
            Assert.Equal(rich.depth + 4 + 2 + 1, placed.depth);

            // Laying out the first text again yields exactly three visible labels, so children
            // from the texts in between do not remain in the count.
            rich.text = "aaaaaaaaaaaaaa bbbb<br>cc";
            EngineHost.RunFrame();
            Assert.Equal(3, Labels(rich).Length);
        }

        [Fact]
        public void SpritesAndBackgroundsComeFromTheAtlas()
        {
            // A repeated sprite attribute makes a UIExFrameASprite with two frames. The bg tag
            // adds a sliced sprite of the given width, parented to its label and drawn beneath it
            // at a lower depth.
            var rich = MakeLabel("<sprite atlas='common' sprite='button_normal'/><sprite atlas='effect_star' sprite='001' sprite='002'/><bg atlas='common' sprite='frame_bg' width='40'>tag</bg>");
            var sprites = rich.GetComponentsInChildren<UISprite>();
            var icon = sprites.First(s => s.spriteName == "button_normal");
            Assert.Equal(4, icon.width);
            Assert.Equal("common", icon.AtlasName);
            var flip = sprites.OfType<UIExFrameASprite>().Single(s => s.spriteCount > 0);
            Assert.Equal(2, flip.spriteCount);
            var bg = sprites.First(s => s.spriteName == "frame_bg");
            Assert.Equal(UIBasicSprite.Type.Sliced, bg.type);
            Assert.Equal(40, bg.width);
            Assert.Equal("tag", bg.transform.parent.GetComponent<UILabel>().text);
            Assert.True(bg.depth < bg.transform.parent.GetComponent<UILabel>().depth);
        }

        [Fact]
        public void EventSegmentsCallLuaOnClickAndAfterThePressTween()
        {
            // An event tag gives its label a BoxCollider. OnClick calls the callback registered
            // for that id with the label object, named "Label", and the tag's param.
            StartLua("log = {} function onNode(go, p) table.insert(log, go.name .. ':' .. p) end");
            var rich = MakeLabel("<event id='1' param='p1'>tap</event> <event id='2' param='p2' scale='true'>hold</event>");
            rich.AddCallback(1, Fn("onNode"));
            rich.AddCallback(2, Fn("onNode"));
            var labels = Labels(rich);
            var tap = labels.First(l => l.text == "tap");
            Assert.NotNull(tap.GetComponent<BoxCollider>());
            tap.gameObject.SendMessage("OnClick");
            Assert.Equal("Label:p1", LuaLog());

            var hold = labels.First(l => l.text == "hold");
            // With scale='true', pressing shrinks the node to 0.9 within four frames. Releasing
            // does not call Lua at once; the callback fires only once the press tween has run,
            // here within eight frames.
            hold.gameObject.SendMessage("OnPress", true);
            EngineHost.RunFrames(4);
            Assert.Equal(0.9f, hold.transform.localScale.x, 2);
            hold.gameObject.SendMessage("OnPress", false);
            Assert.Equal("Label:p1", LuaLog());
            EngineHost.RunFrames(8);
            Assert.Equal("Label:p1,Label:p2", LuaLog());
            // After RemoveCallback(1), clicking the first node no longer reaches Lua.
            rich.RemoveCallback(1);
            tap.gameObject.SendMessage("OnClick");
            Assert.Equal("Label:p1,Label:p2", LuaLog());
        }

        [Fact]
        public void LetterTweensAnimateTheLetters()
        {
            // Letters start one after another, so after three frames the first letter has moved
            // further from posy 20 toward 0 and is more opaque than the last. By twenty frames
            // every letter sits at zero offset with alpha 1. Two colour attributes give the two
            // letters of "xy" different colours.
            var rich = MakeLabel("<tweenletter druation='0.5' type='1' style='0' method='0' posy='20' alpha='0'>abc</tweenletter><tweencolor druation='1' color='#ff0000' color='#0000ff'>xy</tweencolor>");
            var letters = rich.GetComponentInChildren<TweenLetters>();
            Assert.Equal(0.5f, letters.duration);
            EngineHost.RunFrames(3);
            Assert.Equal(3, letters.letterOffsets.Length);
            Assert.True(letters.letterOffsets[0].y < letters.letterOffsets[2].y);
            Assert.True(letters.letterAlphas[0] > letters.letterAlphas[2]);
            EngineHost.RunFrames(20);
            Assert.All(letters.letterAlphas, a => Assert.Equal(1f, a));
            Assert.Equal(Vector3.zero, letters.letterOffsets[2]);

            var colors = rich.GetComponentsInChildren<TweenColorLetters>().Single();
            Assert.Equal(2, colors.letterColors.Length);
            Assert.True(colors.letterColors[0] != colors.letterColors[1]);
        }

        [Fact]
        public void DestroyedLabelsGoToThePoolAndSdfTextFallsBackToTheDynamicFont()
        {
            // Destroying a rich label returns its child labels to a pool, and the next label
            // created takes the very same UILabel instance.
            var root = MakeUIRoot();
            var first = UIRichlabel.Create(root, "one two", 300, 40);
            EngineHost.RunFrame();
            var widget = Labels(first).Single();
            Object.Destroy(first.gameObject);
            EngineHost.RunFrame();
            var second = UIRichlabel.Create(root, "three", 300, 40);
            EngineHost.RunFrame();
            Assert.Same(widget, Labels(second).Single());

            // Text in a bitmap SDF font is split. "Hi " stays on a bitmap-font label 48 wide, and
            // the Chinese characters go to a dynamic-font label 64 wide.
            var sdf = UIRichlabel.Create(root, "<font bitmap='sdf_main' size='32'>Hi 你好</font>", 300, 40);
            EngineHost.RunFrame();
            var parts = Labels(sdf);
            var bitmap = parts.Single(l => l.useBitmapFont);
            var dynamic = parts.Single(l => !l.useBitmapFont);
            Assert.Equal("Hi ", bitmap.text);
            Assert.Equal("你好", dynamic.text);
            Assert.Equal(64, dynamic.width);
            Assert.Equal(48, bitmap.width);

            // The shadow's offsetx and size reach both halves of the split, as effect distance 3
            // and underlay dilate 2.
            var shadowedRich = UIRichlabel.Create(root, "<font bitmap='sdf_main'><shadow offsetx='3' size='2'>Hi 你</shadow></font>", 300, 40);
            EngineHost.RunFrame();
            var shadowed = Labels(shadowedRich);
            Assert.Equal(2, shadowed.Length);
            Assert.All(shadowed, l => Assert.Equal(3f, l.mEffectDistance.x));
            Assert.All(shadowed, l => Assert.Equal(2f, l.effectUnderlayDilate));
        }

        /// <summary>
        /// Fills every pixel with the same RGBA colour and encodes it losslessly, so a decoded
        /// pixel reads back exactly; icon 1 gives (0, 100, 50, 255).
        /// </summary>
        static byte[] Webp(int w, int h, byte r, byte g, byte b)
        {
            var rgba = new byte[w * h * 4];
            for (int i = 0; i < w * h; i++) { rgba[i * 4] = r; rgba[i * 4 + 1] = g; rgba[i * 4 + 2] = b; rgba[i * 4 + 3] = 255; }
            return Sdcb.SimdCodecs.Webp.WebpEncoder.EncodeLossless(rgba, w, h, Sdcb.SimdCodecs.Abstractions.PixelFormat.Rgba32, null, 0);
        }

        [Fact]
        public void DynamicAtlasDecodesIconsPacksThemAndReleasesThem()
        {
            // Lays out a bundle on disk: a .unity3d file listing ten .bytes entries, and a folder
            // of the same name that holds them. Each entry is an 8 by 8 icon whose red channel is
            // i * 20.
            var folder = Path.Combine(Application.streamingAssetsPath, "ui", "icon", "items");
            Directory.CreateDirectory(folder);
            var names = Enumerable.Range(1, 10).Select(i => "icon_" + i).ToList();
            File.WriteAllText(folder + ".unity3d", string.Join("\n", names.Select(n => n + ".bytes")));
            for (int i = 0; i < 10; i++) File.WriteAllBytes(Path.Combine(folder, names[i] + ".bytes"), Webp(8, 8, (byte)(i * 20), 100, 50));

            var atlas = new GameObject("icons").AddComponent<UIDynamicAtlas>();
            bool packed = false;
            atlas.CompleteCallback = (n, ok, a, err) => packed = ok;
            atlas.AddAssetBundle("items", ResCommon.instance.getbundleInStreamingAsset("ui/icon/items.unity3d"));
            var root = MakeUIRoot();
            // At first GetTexture gives each widget its own decoded 8 by 8 texture. A few frames
            // later the atlas packs them, reports success through CompleteCallback and switches
            // the widgets to one shared texture.
            var textures = names.Take(9).Select(n => { var t = UITexture.Create(root); Assert.True(atlas.GetTexture("items", n, t)); return t; }).ToList();
            Assert.Equal(8, textures[0].mainTexture.width);
            Assert.True(((Texture2D)textures[0].mainTexture).GetPixel(3, 3) == (Color)new Color32(0, 100, 50, 255));

            EngineHost.RunFrames(3);
            Assert.True(packed);
            Assert.True(textures[0].useDynamicAtlas);
            Assert.Same(textures[0].mainTexture, textures[8].mainTexture);
            Rect outer = new Rect(), inner = new Rect();
            Assert.True(atlas.GetouterAndInner(textures[1], ref outer, ref inner));
            // The second icon's outer rect starts at x 9, one pixel past the first 8-wide icon.
            Assert.Equal(new Rect(9f, 0f, 8f, 8f), outer);
            var packedTexture = textures[0].mainTexture;
            // icon_10 was not among the nine packed icons, so it gets a separate texture; asking
            // for icon_1 again brings back the packed one.
            Assert.True(atlas.GetTexture("items", "icon_10", textures[0]));
            Assert.NotSame(packedTexture, textures[0].mainTexture);
            Assert.True(atlas.GetTexture("items", "icon_1", textures[0]));
            Assert.Same(packedTexture, textures[0].mainTexture);

            // Release(true) drops the packing, so rect lookups fail. convertWebpTexture returns
            // null for bytes that are not WebP.
            atlas.Release(true);
            Assert.False(atlas.GetouterAndInner(textures[1], ref outer, ref inner));
            Assert.Null(ResCommon.instance.convertWebpTexture(new byte[] { 1, 2, 3 }, 4, true, false));
        }

        [Fact]
        public void HudTextFollowsItsCurvesAndCallsLuaOnceAtTheEnd()
        {
            StartLua("log = {} function done() table.insert(log, 'done') end");
            // HostClock lets PassRealTime advance the time the HUD reads. The x curve runs from 0
            // to 100 over 0.2 s, scale stays at 2, and alpha falls from 1 to 0. After 0.1 s plus
            // one frame step, x is 100 * (0.1 + step) / 0.2 and alpha lies between the ends.
            EngineHost.HostClock = true;
            var go = UILabel.Create(MakeUIRoot()).gameObject;
            var x = AnimationCurve.Linear(0f, 0f, 0.2f, 100f);
            var alpha = AnimationCurve.Linear(0f, 1f, 0.2f, 0f);
            var hud = HUDText.begin(go, 0.2f, x, null, AnimationCurve.Constant(0f, 1f, 2f), alpha, Fn("done"));
            EngineHost.PassRealTime(0.1f);
            EngineHost.RunFrame();
            HUDText.UpdateHudText();
            Assert.Equal(100f * (0.1f + EngineHost.FrameStep) / 0.2f, go.transform.localPosition.x, 1);
            Assert.Equal(2f, go.transform.localScale.x);
            Assert.InRange(go.GetComponent<UIWidget>().alpha, 0.01f, 0.7f);

            // Passing 0.25 s overruns the duration, and the done callback is logged once across
            // the three updates.
            EngineHost.PassRealTime(0.25f);
            for (int i = 0; i < 3; i++) { EngineHost.RunFrame(); HUDText.UpdateHudText(); }
            Assert.Equal("done", LuaLog());

            // A new begin on the same object does not move it on its own; x stays at 100 while no
            // update runs.
            hud.lerp = 1f;
            HUDText.begin(go, 0.2f, AnimationCurve.Constant(0f, 1f, -50f), null, null, null, null);
            Assert.Equal(100f, go.transform.localPosition.x, 1);

            var preset = ScriptableObject.CreateInstance<HUDTextData>();
            preset.duration = 1.5f;
            Assert.Equal(1.5f, preset.duration);
        }

        [Fact]
        public void SdfMaterialsAndLineGeometry()
        {
            // Only the TMPro SDF shader counts as an SDF material. InitSDFMat sets the face colour
            // to white and the bold weight to runtimeWeightBold.
            var sdf = new Material(Shader.Find("TMPro/Mobile/SDF"));
            Assert.True(UILabelSDFExt.IsSDFMat(sdf));
            Assert.False(UILabelSDFExt.IsSDFMat(new Material(Shader.Find("Unlit/Transparent Colored"))));
            UILabelSDFExt.InitSDFMat(sdf);
            Assert.Equal(Color.white, sdf.GetColor("_FaceColor"));
            Assert.Equal(UILabelSDFExt.runtimeWeightBold, sdf.GetFloat("_WeightBold"));

            var root = MakeUIRoot();
            EngineHost.RunFrame();
            // Three points give two segments of four vertices each, eight in all. With lineWidth
            // 4, the first pair lies 2 either side of the start point, and the pair that starts
            // the second segment spans the full width of 4.
            var line = NGUITools.AddChild(root).AddComponent<UILine>();
            line.atlas = ResCommon.instance.getAtlas(null, "common", null, false);
            line.spriteName = "frame_bg";
            line.lineWidth = 4;
            line.ClearPos();
            line.Add(new Vector3(0f, 0f, 0f));
            line.Add(new Vector3(10f, 0f, 0f));
            line.Add(new Vector3(10f, 10f, 0f));
            var verts = new BetterList<Vector3>();
            var uvs = new BetterList<Vector2>();
            var cols = new BetterList<Color32>();
            line.OnFill(verts, uvs, cols);
            Assert.Equal(8, verts.size);
            Assert.Equal(8, cols.size);
            Assert.Equal(new Vector3(0f, -2f, 0f), verts[0]);
            Assert.Equal(new Vector3(0f, 2f, 0f), verts[1]);
            Assert.Equal(4f, Vector3.Distance(verts[4], verts[5]));
            // A frame clears hasChanged, and removing a point sets it again.
            EngineHost.RunFrame();
            Assert.False(line.hasChanged);
            line.Remove(2);
            Assert.True(line.hasChanged);
        }
    }
}
