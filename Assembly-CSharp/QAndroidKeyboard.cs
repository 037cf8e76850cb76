/*
 * Puts Unity's TouchScreenKeyboard and a native Android input dialog behind one interface. The
 * native dialog is reached through CallPlatformFunc on the current UnityPlayer activity. Open
 * stores the chosen type in a static field and returns one shared instance. Every property checks
 * that static type on each access, so the latest Open decides which backend all reads and writes
 * use. Native replies come back as strings and are parsed into bool or int.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QAndroidKeyboard
{
    public static TouchScreenKeyboard mKeyboard = null;
    private static QAndroidKeyboard instance = null;
    static int mkeyboardtype=0;
    public QAndroidKeyboard()
    {
        
    }
    /// <summary>
    /// For type 1, only initialText, secure and keyboardtype come from the arguments; the other
    /// dialog options are sent as fixed values in JSON. Any other type opens Unity's keyboard with
    /// the Default layout, using only initialText and secure.
    /// </summary>
    public static QAndroidKeyboard Open(string initialText, int type, bool correction, bool multiline, 
	    bool secure, bool alert, string placeholder, int keyboardtype)
    {
        if (instance==null)
        {
            instance = new QAndroidKeyboard();
        }

        // Stored statically, so it also changes the backend for an instance returned by an earlier
        // Open.
        mkeyboardtype = keyboardtype;
        if (mkeyboardtype ==1)
        {
            Dictionary<string, object> rdata = new Dictionary<string, object>();
            rdata.Add("initialText", initialText);
            rdata.Add("typeInt", 0);
            rdata.Add("correction", false);
            rdata.Add("multiline", false);
            rdata.Add("secure", secure);
            rdata.Add("alert", false);
            rdata.Add("placeholder", string.Empty);
            rdata.Add("keyboardtype", mkeyboardtype);
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call<string>("CallPlatformFunc", new object[] { "ShowSoftInput", JsonHelper.ToJson(rdata)
                ,string.Empty });

        }
        else
        {
            mKeyboard = TouchScreenKeyboard.Open(initialText, TouchScreenKeyboardType.Default, 
                false, false, secure, false,string.Empty);
        }

		return instance;
	}

	public void SetPosition(float x, float y)
	{
	}
    public static void SetUIScreenSize()
    {
    }

    public bool active
    {
        get
        {
            // Each read makes a fresh JNI call. The reply goes through bool.Parse, which throws
            // FormatException unless it reads as true or false.
            if (mkeyboardtype == 1)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                string bs = jo.Call<string>("CallPlatformFunc", new object[] { "QdkeyboardIsActive" + "", string.Empty, string.Empty });
                return bool.Parse(bs);
            }
            else
            {
                // Before any Unity keyboard has been opened, this reports inactive.
                if (mKeyboard == null)
                    return false;

                return mKeyboard.active;
            }
        }
        // Only closing is supported, and only for Unity's keyboard. Setting true, or any value
        // while the native dialog is in use, does nothing.
        set
        {
            if (mkeyboardtype != 1)
            {
                if (mKeyboard != null && !value)
                {
                    mKeyboard.active = value;
                }
            }
        }
        }
	public bool wasCanceled 
	{
        get
        {
            // The native dialog exposes no cancel state, so this is false for it.
            if (mkeyboardtype == 1)
            {
                return false;
            }
            else
            {
                if (mKeyboard != null)
                    return mKeyboard.wasCanceled;
        
                return false;
            }
        }
    }
    /// <summary>
    /// For the native dialog, the height comes back as text and is parsed with int.Parse, which
    /// throws on a non-numeric reply. Unity's keyboard always gives 0 here.
    /// </summary>
    public int akeyboardheight
    {
        get
        {
            if (mkeyboardtype == 1)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                string bs = jo.Call<string>("CallPlatformFunc", new object[] { "QdKeyboardGetHeight"+"", string.Empty, string.Empty });
                return int.Parse(bs);
            }
            else
            {
                return 0;
            }
        }
    }
    public bool done 
	{
		get
		{
            if (mkeyboardtype == 1)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // Queried from the native side on every read, like active, and parsed the same
                // way.
                string bs = jo.Call<string>("CallPlatformFunc", new object[] { "QdkeyboardIsDone" + "", string.Empty, string.Empty });
                return bool.Parse(bs);

            }
            else
            {
                if (mKeyboard == null)
                    return false;

                return mKeyboard.done;
            }

		}
	}
    public string text
    {
        get
        {
            // The native text is returned exactly as the activity replies; with Unity's keyboard,
            // an empty string stands in until one is opened.
            if (mkeyboardtype == 1)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                string bs = jo.Call<string>("CallPlatformFunc", new object[] { "QdkeyboardGetText" + "", string.Empty, string.Empty });
               return bs;
            }
            else
            {
                if (mKeyboard == null)
                    return string.Empty;

                return mKeyboard.text;
            }
        }
        // For the native dialog, the new text goes in the second argument and the reply is
        // ignored.
        set
        {
            if (mkeyboardtype == 1)
            {

                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                string bs = jo.Call<string>("CallPlatformFunc", new object[] { "QdkeyboardSetText" + "", value, string.Empty });

            }
            else
            {
                if (mKeyboard != null)
                    mKeyboard.text = value;
            }
        }
    }
}
