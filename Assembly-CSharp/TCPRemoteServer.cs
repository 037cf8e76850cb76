/*
 * Listens on the loopback address, runs each chunk of text received from a client as Lua through
 * LuaScriptMgr, and can write ASCII text back to the latest client. StartListener must be called
 * first, because it allocates the shared read buffer before the accept loop starts. After that,
 * accepting and reading chain themselves through Begin/End callbacks.
 */
using System.Collections.Generic;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using LuaInterface;

/// <summary>
/// 远程调试
/// </summary>
public class TCPRemoteServer
{
    //远程调试端口
    public static int listenerPort = 9096;
    static TcpListener tcpListener;
    /// <summary>
    /// Holds only the most recently accepted client; a new connection replaces it as the target of
    /// SendBackMsg.
    /// </summary>
    static TcpClient connectedTcpClient;
    public static bool Started;
    static List<string> msgs;
    /// <summary>
    /// Shared 4096-byte receive buffer, reused by every read.
    /// </summary>
    static byte[] buff;
    
    public static TCPRemoteServer instance;
    
    /// <summary>
    /// 监听端口打开
    /// </summary>
    public static void StartListener()
    {
        Started = true;
        buff = new byte[4096];
        msgs = new List<string>();
        ListenForIncommingRequests();
    }

    private static void LuaCall(string lua)
    {
        LuaScriptMgr.Instance.DoString(lua);
    }

    /// <summary>
    /// 远程链接请求
    /// </summary>
    /// <param name="ar"></param>
    private static void AcceptClient(IAsyncResult ar)
    {
        connectedTcpClient = tcpListener.EndAcceptTcpClient(ar);
        connectedTcpClient.GetStream().BeginRead(buff, 0, 4096, OnRead, connectedTcpClient.GetStream());
        // Re-arms accepting so later clients can connect; an earlier client's read loop keeps
        // running on its own stream.
        tcpListener.BeginAcceptTcpClient(AcceptClient, null);
    }

    /// <summary>
    /// 读取远程调试信息发送过来执行lua
    /// </summary>
    /// <param name="ar"></param>
    private static void OnRead(IAsyncResult ar)
    {
        NetworkStream stream = ar.AsyncState as NetworkStream;
        int nRead = stream.EndRead(ar);
        // Zero bytes means the peer closed the stream, so the client reference is cleared and the
        // read loop ends.
        if (nRead == 0)
        {
            connectedTcpClient = null;
            return;
        }
        byte[] bys = new byte[nRead];
        // Each read is copied out and run as one Lua chunk, so a script larger than 4096 bytes or
        // split across reads runs in pieces; non-ASCII bytes decode as '?'.
        Array.Copy(buff, 0, bys, 0, nRead);
        LuaCall(UnicodeEncoding.ASCII.GetString(bys));
        // The next read starts only after the Lua call returns.
        stream.BeginRead(buff, 0, 4096, OnRead, stream);
    }

    /// <summary>
    /// 开始监听远程调试请求
    /// </summary>
    public static void ListenForIncommingRequests()
    {
        tcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), listenerPort);
        tcpListener.Start();
        Debug.Log("Server is listening");
        tcpListener.BeginAcceptTcpClient(AcceptClient, null);
    }

    /// <summary>
    /// 远程发送信息
    /// </summary>
    /// <param name="ar"></param>
    private static void OnWrite(IAsyncResult ar)
    {
        connectedTcpClient.GetStream().EndWrite(ar);
    }


    /// <summary>
    /// 发送信息过远程
    /// </summary>
    /// <param name="msg"></param>
    public static void SendBackMsg(string msg)
    {
        // Does nothing when no client is connected or the last one has closed.
        if (connectedTcpClient != null)
        {
            byte[] bys = ASCIIEncoding.ASCII.GetBytes(msg);
            connectedTcpClient.GetStream().BeginWrite(bys, 0, bys.Length, OnWrite, null);
        }
    }
}
