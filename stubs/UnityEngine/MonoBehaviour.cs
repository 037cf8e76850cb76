// Stand-in of UnityEngine.MonoBehaviour: coroutines (Coroutine and the yield instructions) and
// Invoke, run by EngineHost's frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<InvokeEntry> m_Invokes = new List<InvokeEntry>();

        internal class InvokeEntry { public string method; public float time; public float repeat; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            // A method name that is not found gives a NullReferenceException in this stub; Unity
            // logs an error that the coroutine couldn't be started.
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; m_Coroutines.Remove(routine); } }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in m_Coroutines.ToArray())
                if (co.Root == routine) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in m_Coroutines) co.done = true;
            m_Coroutines.Clear();
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_Invokes.Add(new InvokeEntry { method = methodName, time = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() { m_Invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(e => e.method == methodName); }
        public bool IsInvoking() { return m_Invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return m_Invokes.Exists(e => e.method == methodName); }

        public static void print(object message) { Debug.Log(message); }

        internal void RunInvokes()
        {
            foreach (var e in m_Invokes.ToArray())
            {
                if (e.time > Time.time || !m_Invokes.Contains(e)) continue;
                if (e.repeat > 0f) e.time += e.repeat; else m_Invokes.Remove(e);
                Messages.Send(this, e.method);
            }
        }

        internal void RunCoroutines()
        {
            foreach (var co in m_Coroutines.ToArray())
            {
                if (co.done) continue;
                co.Step();
            }
            m_Coroutines.RemoveAll(c => c.done);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal bool done;
        float m_WaitUntil = -1f;
        Coroutine m_WaitFor;
        AsyncOperation m_WaitOp;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            Root = routine;
            m_Stack.Push(routine);
        }

        internal void Step()
        {
            if (m_WaitUntil >= 0f) { if (Time.time < m_WaitUntil) return; m_WaitUntil = -1f; }
            if (m_WaitFor != null) { if (!m_WaitFor.done) return; m_WaitFor = null; }
            if (m_WaitOp != null) { if (!m_WaitOp.isDone) return; m_WaitOp = null; }
            while (!done)
            {
                if (m_Stack.Count == 0) { done = true; return; }
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { m_Stack.Pop(); continue; }
                var cur = top.Current;
                var seconds = cur as WaitForSeconds;
                if (seconds != null) { m_WaitUntil = Time.time + seconds.m_Seconds; return; }
                var co = cur as Coroutine;
                if (co != null) { if (!co.done) { m_WaitFor = co; return; } continue; }
                var op = cur as AsyncOperation;
                if (op != null) { if (!op.isDone) { m_WaitOp = op; return; } continue; }
                var nested = cur as IEnumerator;
                if (nested != null) { m_Stack.Push(nested); continue; }
                // Any other yielded value, including null and WaitForEndOfFrame, waits for the
                // next RunCoroutines call; Unity resumes after WaitForEndOfFrame at the end of the
                // same frame.
                return;
            }
        }
    }
}
