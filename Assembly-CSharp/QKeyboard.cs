/*
 * Wraps a native text keyboard that lives in the Android activity. Every property except
 * fontColor, and the second Open overload, fetch Unity's current activity through the Java bridge
 * and call a method on it by name, so almost no keyboard state is held on the C# side. Callers get
 * the one shared instance from Open, then poll done and text each frame to read what was typed.
 */
using UnityEngine;

public class QKeyboard
{
	/// <summary>
	/// Shared instance returned by both Open overloads; it is created on the first call and then
	/// reused.
	/// </summary>
	private static QKeyboard instance;

	/// <summary>
	/// Kept only in C#; nothing in this class passes it to the native keyboard.
	/// </summary>
	private Color mFontColor;

	public bool active
	{
		get
		{
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			return androidJavaObject.Call<bool>("qdkeyboardIsActive", new object[0]);
		}
		set
		{
			// Only false is forwarded to the activity; assigning true has no effect here.
			if (!value)
			{
				AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
				androidJavaObject.Call("qdkeyboardSetActive", new object[1]
				{
					value
				});
			}
		}
	}

	public bool wasCanceled => false;

	public Color fontColor
	{
		get
		{
			return mFontColor;
		}
		set
		{
			mFontColor = value;
		}
	}

	public int akeyboardheight
	{
		get
		{
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			return androidJavaObject.Call<int>("qdKeyboardGetHeight", new object[0]);
		}
	}

	public bool done
	{
		get
		{
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			return androidJavaObject.Call<bool>("qdkeyboardIsDone", new object[0]);
		}
	}

	public string text
	{
		get
		{
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			return androidJavaObject.Call<string>("qdkeyboardGetText", new object[0]);
		}
		set
		{
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			androidJavaObject.Call("qdkeyboardSetText", new object[1]
			{
				value
			});
		}
	}

	/// <summary>
	/// Only creates or returns the shared instance; it makes no call to the activity.
	/// </summary>
	public static QKeyboard Open(float x, float y, float width, int fontSize, string holder, string text, int keyboardType, float anchorHorizontal, float anchorVertical)
	{
		if (instance == null)
		{
			instance = new QKeyboard();
		}
		return instance;
	}

	/// <summary>
	/// Asks the activity to show its keyboard through showSoftInput with eight arguments; the Java
	/// method must accept this order and these types for the call to succeed.
	/// </summary>
	public static QKeyboard Open(string initialText, int type, bool correction, bool multiline, bool secure, bool alert, string placeholder, int keyboardtype)
	{
		if (instance == null)
		{
			instance = new QKeyboard();
		}
		AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
		androidJavaObject.Call("showSoftInput", new object[8]
		{
			initialText,
			0,
			false,
			false,
			secure,
			false,
			string.Empty,
			keyboardtype
		});
		return instance;
	}

	public void SetPosition(float x, float y)
	{
	}

	public static void SetUIScreenSize()
	{
	}
}
