/*
 * Forwards a timeline event's type and parameter strings to the script function held in luacb and
 * logs each call. With no function set, it only logs.
 */
using UnityEngine;
using LuaInterface;

public class TLEventProxy : MonoBehaviour
{
    public LuaFunction luacb;

    public void FireEvent(string eventType ,string eventParams)
    {
        QLog.Log("[TLEventProxy]FireEvent, {0}, {1}, {2}", luacb, eventType, eventParams);
        if (luacb != null)
        {
            QLog.Log("[TLEventProxy]FireEvent2, {0}, {1}, {2}", luacb, eventType, eventParams);
            luacb.Call<string, string>(eventType, eventParams);
        }
    }

}
