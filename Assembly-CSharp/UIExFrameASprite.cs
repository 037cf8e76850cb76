/*
 * Plays a frame animation on an atlas sprite by switching spriteName through the names in
 * mSprites. OnUpdate adds Time.deltaTime to mSecTime, and once it exceeds mIntervalSec it resets
 * the timer and calls PlayNextFrame, which wraps for Loop and stops for Once. mSpriteCount caches
 * the frame count that OnUpdate reads. InitAtlas loads the atlas by name and waits while it is
 * still being decoded.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIExFrameASprite : UISprite
{
	public enum PlayStyle
	{
		Once = 0,
		Loop = 1,
		None = 2,
	}

	int currentFrame = 0;
	int delTime = 0;
	float mSecTime = 0f;
	bool mStopPlaying = false;
	/// <summary>
	/// Refreshed in OnStart, AddSprite, RemoveSprite and the SpriteName setter; animation runs only
	/// while it is above 1.
	/// </summary>
	int mSpriteCount = 0;
	[System.NonSerialized]
	public bool frameEffect = false;

	[SerializeField]
	private PlayStyle mPlayStyle = PlayStyle.Loop;
	public float mIntervalSec = 0.3333f;
	public List<string> mSprites = new List<string>();
	public PlayStyle playStyle
	{
		get
		{
			return mPlayStyle;
		}
		set
		{
			mPlayStyle = value;
			// Changing the style also resumes playback.
			Play();
		}
	}

	public int spriteCount
	{
		get
		{
			return mSprites.Count;
		}
	}

	public string SpriteName
	{
		get
		{
			return spriteName;
		}
		set
		{
			spriteName = value;
			// Replaces frame 0, or makes the name the single frame when the list is empty.
			if (mSprites.Count > 0)
			{
				mSprites[0] = value;
			}
			else
			{
				mSprites.Add(value);
				mSpriteCount = 1;
			}
		}
	}

	public override void InitAtlas()
	{
		if (!string.IsNullOrEmpty(mAtlasName))
		{
			if (atlas == null || dirty)
			{
				UIAtlas mAtlas = null;
				if (Application.isPlaying)
				{
					if (UIHelper.UIUseAsynDecode)
					{
						// 检测是否为后台解码
						// 如果是后台解码的情况下，如果atlas已经有了，会导致sprite的hasBorder等数据无法正确读取的情况
						// 这里进行预先判断，如果是在解码情况下，等解码完成后进行读取
						bool needReturn = ResCommon.instance.checkDecodingAtlas(this);
						if (needReturn == true)
						{
							return;
						}
						mAtlas = ResCommon.instance.getAtlas(gameObject, mAtlasName, null, false);
					}
					else
					{
						// The callback fetches the atlas again once loading finishes; if the
						// sprite was destroyed in the meantime it only calls CheckNeedOpenWindow.
						mAtlas = ResCommon.instance.getAtlas(gameObject, mAtlasName, delegate ()
						{
							if (this == null || this.gameObject == null)
							{
								CheckNeedOpenWindow();
								return;
							}
							atlas = ResCommon.instance.getAtlas(gameObject, mAtlasName, null, frameEffect);
							InitAfterLoadAtlas();
						}, frameEffect);
					}
				}
				else
				{
					// 编辑器用使用这段代码，要放在最后
					mAtlas = UILoader.instance.GetResource<UIAtlas>(mAtlasName);
				}
				// A null result means nothing more happens now; in the callback path the callback
				// completes the setup.
				if (mAtlas != null)
				{
					atlas = mAtlas;
					InitAfterLoadAtlas();
				}
				return;
			}
		}
		// Reached when there is no atlas name, or an atlas is already set and not dirty.
		CheckNeedOpenWindow();
	}

	protected override void OnStart()
	{
		base.OnStart();
		mSpriteCount = mSprites.Count;
	}

	public void OnInit()
	{
		base.OnInit();
		if (spriteCount > 0)
		{
			Play();
		}
	}

	public static UIExFrameASprite CreateFrameEffect(string name, GameObject parent, string atlas, int spriteLength)
	{
		if (parent == null) return null;

		GameObject go = new GameObject();
		go.name = "Sprite";

		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		UIExFrameASprite sprite = go.AddComponent<UIExFrameASprite>();
		sprite.name = name;
		sprite.PerfectAfterLoad = true;

		sprite.frameEffect = true;
		sprite.ignoreBatch = true;

		sprite.AtlasName = atlas;
		sprite.depth = NGUITools.CalculateNextDepth(parent);
		sprite.mIntervalSec = 0.15f;
		for (int i = 1; i <= spriteLength; i++)
		{
			// Names are the 1-based index padded to three digits: with spriteLength 12 they run
			// from "001" to "012".
			sprite.AddSprite(string.Format("{0:000}", i));
		}

		return sprite;
	}

	public static UIExFrameASprite Create(string name, GameObject parent, string atlas = null, string sprite = null)
	{
		if (parent == null) return null;

		GameObject go = new GameObject();
		go.name = name;
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		UIExFrameASprite sp = go.AddComponent<UIExFrameASprite>();
		sp.name = name;
		sp.PerfectAfterLoad = true;
		sp.ignoreBatch = true;
		sp.AtlasName = atlas;
		if (!string.IsNullOrEmpty(sprite))
		{
			sp.SpriteName = sprite;
		}
		sp.depth = NGUITools.CalculateNextDepth(parent);
		sp.mIntervalSec = 0.3f;
		return sp;
	}

	public void Clear()
	{
		base.Clear();
		mSprites.Clear();
		CheckNeedOpenWindow();
		groupIndex = -1;
	}

	public void ChangeSprite(int index, string spriteName)
	{
		// Out-of-range indices are ignored; with exactly one frame the shown name changes at once
		// too.
		if (index >= mSprites.Count || index < 0)
		{
			return;
		}
		mSprites[index] = spriteName;
		if (mSprites.Count == 1)
		{
			this.spriteName = spriteName;
		}
	}
	public void AddSprite(string sp)
	{
		// On the first add, a name already shown is kept as frame 0 ahead of sp; with no name
		// shown, sp becomes both the shown name and frame 0.
		if (mSprites.Count == 0)
		{
			if (!string.IsNullOrEmpty(spriteName))
			{
				mSprites.Add(spriteName);
			}
			else
			{
				spriteName = sp;
			}

		}
		mSprites.Add(sp);
		mSpriteCount = mSprites.Count;
	}

	public void RemoveSprite(string spriteName)
	{
		// List.Remove drops only the first matching entry.
		mSprites.Remove(spriteName);
		mSpriteCount = mSprites.Count;
		if (mSprites.Count == 0)
		{
			this.spriteName = string.Empty;
		}
	}

	public void SetIntervalSec(float sec)
	{
		mIntervalSec = sec;
	}

	public void Play()
	{
		mStopPlaying = false;
	}

	public void Stop()
	{
		mStopPlaying = true;
	}


	protected override void Awake()
	{
		atlas = null;
		base.Awake();
	}

	void PlayNextFrame(int cnt)
	{
		currentFrame++;
		// Trace with 3 frames: from frame 2 the index becomes 3. Loop resets it to 0, while Once
		// stops and leaves it at 3, so the check below returns and frame 2 stays shown. Play alone
		// stops again on the next tick because the index is still past the end; ResetToBegin must
		// come first.
		if (currentFrame >= cnt)
		{
			if (mPlayStyle == PlayStyle.Once)
			{
				Stop();
			}
			else
			{
				currentFrame = 0;
			}
		}
		if (mSprites.Count <= currentFrame)
		{
			return;
		}

		spriteName = mSprites[currentFrame];
	}

	public void ResetToBegin()
	{
		currentFrame = 0;
	}

	// 需要允许覆盖width和height
	public override int width
	{
		get
		{
			return base.width;
		}
		set
		{
			PerfectAfterLoad = false;
			base.width = value;
		}
	}
	public override int height
	{
		get
		{
			return base.height;
		}
		set
		{
			PerfectAfterLoad = false;
			base.height = value;
		}
	}

    protected override void OnUpdate()
    {
        // While dirty, OnStart runs again so mSpriteCount matches the list before animating.
        if (dirty)
        {
            OnStart();
        }
        base.OnUpdate();

        if (mSprites == null)
        {
            return;
        }
        if (!mStopPlaying)
        {
            if (mPlayStyle != PlayStyle.None)
            {
                if (mSpriteCount > 1)
                {
                    mSecTime += Time.deltaTime;
                    // The test is strictly greater and leftover time is dropped on reset: at 30
                    // fps (about 0.033 s per tick) a 0.15 s interval advances every 5 ticks, about
                    // 0.167 s.
                    if (mSecTime > mIntervalSec)
                    {
                        mSecTime = 0f;
                        PlayNextFrame(mSpriteCount);
                    }
                }
            }
        }
    }
}
