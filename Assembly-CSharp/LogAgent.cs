/*
 * Wraps a native log manager, with one agent handle per instance. A static count of live instances
 * decides when the shared manager is destroyed: the first constructor destroys it before creating
 * a handle, and the last finalizer destroys it again.
 */
using System;
using UnityEngine;

public class LogAgent
{
    private static int m_cnt = 0;

    public IntPtr m_log_agent = IntPtr.Zero;


    public LogAgent (string log_path, string catagory)
    {
        // The first live agent clears any manager state left over from earlier agents.
        if (m_cnt == 0)
        {
            LogManagerInterface.LogManager_Destroy();
        }
        m_log_agent = NewLogAgent();
        SetCatagory(m_log_agent, catagory, log_path, true, false);
        m_cnt++;
    }

    /// <summary>
    /// Runs on the garbage collector's finalizer thread, so the stop and destroy calls happen
    /// whenever collection occurs, not when the agent is last used.
    /// </summary>
    ~LogAgent ()
    {
        LogManagerInterface.LogManager_Stop(m_log_agent);
        m_log_agent = IntPtr.Zero;
        m_cnt--;
        if (m_cnt <= 0)
        {
            LogManagerInterface.LogManager_Destroy();
        }
    }

    public IntPtr NewLogAgent ()
    {
        return LogManagerInterface.LogManager_NewLogAgent();
    }

    public void SetCatagory (IntPtr logAgent, string catagory, string output, bool syn = false, bool old_file_save = false)
    {
        // Init is applied to the handle before its category, output path and flags are set.
        LogManagerInterface.LogManager_Init(logAgent);
        LogManagerInterface.LogManager_SetCatagory(logAgent, catagory, output, syn, old_file_save);
    }

    public void print (int log_level, string str)
    {
        LogManagerInterface.LogManager_print(m_log_agent, log_level, str);
    }

    public void print (int log_level, int log_catagory, string str)
    {
        LogManagerInterface.LogManager_print(m_log_agent, log_level, log_catagory, str);
    }
}
