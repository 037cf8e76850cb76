/*
 * Splits text containing tags such as <b>, <c k='v'> or self-closing <br/> into a flat list of
 * text segments, each carrying the stack of tags open around it. Parse resets state and calls
 * DataParse, which scans characters and tries AtomParse at each one. AtomParse reads a tag name
 * and its attributes, pushes the tag, recurses into DataParse for the body up to "</", then pops
 * it. The low-level readers hand results back through mData and mDataLen, so each Str or ToData
 * call overwrites the previous result.
 */
using UnityEngine;

public class MiniHtmlParser
{
    /// <summary>
    /// Static, so this scratch result is shared by every parser instance.
    /// </summary>
    static string mData = string.Empty;
    static int mDataLen = 0;
    static System.Text.StringBuilder mStringBuilder = new System.Text.StringBuilder();
    int mTxtLen;
    string mTxt = string.Empty;
    static int i = 0;

    public struct Attr
    {
        public string key;
        public string value;
    }

    public struct Atom
    {
        public string atom_name;
        public BetterList<Attr> attr_list;
    }

    public struct Data
    {
        public string data;
        public BetterList<Atom> atom_list;
    }

    BetterList<Atom> m_atom_stack = new BetterList<Atom>();
    BetterList<Data> m_data_list = new BetterList<Data>();

    public void Clear()
    {
        mTxt = string.Empty;
        mData = string.Empty;
    }

    /// <summary>
    /// Returns the parser's own m_data_list, which the next Parse clears. For
    /// "ab&lt;b&gt;cd&lt;/b&gt;ef" the result is "ab" with no tags, "cd" with [b], then "ef" with
    /// no tags.
    /// </summary>
    public BetterList<Data> Parse(string txt)
    {
        m_atom_stack.Clear();
        m_data_list.Clear();
        mTxt = txt;
        mTxtLen = mTxt.Length;

        DataParse(0, string.Empty, true);
        return m_data_list;
    }

    bool IsSpace(int idx)
    {
        return mTxt[idx] == ' ' || mTxt[idx] == '\t';
    }

    void Eat(ref int index)
    {
        while (index < mTxtLen && IsSpace(index))
            ++index;

        return;
    }

    void AtomNameParse(ref int idx)
    {
        Str(ref idx);
    }

    void AttrNameParse(ref int idx)
    {
        Str(ref idx);
    }

    bool BeginWith(int idx, string s)
    {
        int cnt_idx = idx;
        int cnt_s_idx = 0;
        int s_end = s.Length;
        while (cnt_idx < mTxtLen && cnt_s_idx < s_end && mTxt[cnt_idx] == s[cnt_s_idx])
        {
            ++cnt_idx;
            ++cnt_s_idx;
        }
        //完全匹配
        return cnt_s_idx == s_end;
    }

    /// <summary>
    /// An empty range sets mDataLen to 0 but leaves mData at its old value, so callers test
    /// mDataLen, not mData.
    /// </summary>
    void ToData(int beg, int end)
    {
        if (beg == end)
        {
            mDataLen = 0;
            return;
        }
        mDataLen = end - beg;
        mStringBuilder.Length = 0;
        mStringBuilder.Append(mTxt, beg, mDataLen);
        mData = mStringBuilder.ToString();
    }

    /// <summary>
    /// Reads a run of ASCII letters and underscores and moves idx past it. A digit or any other
    /// char ends the run, so "h1" yields only "h".
    /// </summary>
    void Str(ref int idx)
    {
        if (idx >= mTxtLen)
        {
            mDataLen = 0;
            return;
        }
        int t = idx;
        char c = mTxt[idx];
        while (c != '\0' && 
               ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) || (c == '_'))
        {
            ++idx;
            if (idx >= mTxtLen)
                break;
            c = mTxt[idx];
        }
        ToData(t, idx);
    }

    void AddDataSegment(int data_index, bool is_special_flag)
    {
        Data data;
        data.data = mData;
        data.atom_list = new BetterList<Atom>(m_atom_stack);
        m_data_list.Insert(data_index, data);
    }

    /// <summary>
    /// On success, sets ret just past the whole tag and returns true. On any failure, pops the atom
    /// it pushed and returns false without assigning ret, so DataParse keeps s and treats the
    /// '&lt;' as plain text.
    /// </summary>
    bool AtomParse(int s, ref int ret)
    {
        if (s >= mTxtLen)
        {
            ret = s; return true;
        }
        //atom name
        if (mTxt[s++] != '<')
        {
            return false;
        }
        AtomNameParse(ref s);
        if (mDataLen == 0)
        {
            return false;
        }
        int top = m_atom_stack.size;
        //new atom
        Atom atom;
        atom.attr_list = new BetterList<Attr>();
        atom.atom_name = mData;

        m_atom_stack.Add(atom);

        bool is_single_atom = false;
        
        while (true)
        {
            Eat(ref s);
            if (s >= mTxtLen)
            {
                m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                return false;
            }
            char c = mTxt[s];
            if (c == '/')
            {
                ++s;
                if (s >= mTxtLen || mTxt[s] != '>')
                {
                    m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                    return false;
                }
                ++s;
                is_single_atom = true;
                //single atom;
                break;
            }
            else if (c == '>')
            {
                ++s;
                is_single_atom = false;
                break;
            }
            //0 or more
            //attr name
            AttrNameParse(ref s);
            if (mDataLen == 0)
            {
                m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                return false;
            }
            Attr attr;
            attr.key = mData;
            // Cleared so a quoted empty value such as k='' yields an empty string, since DataParse
            // calls ToData only for a non-empty range.
            mData = string.Empty;
            Eat(ref s);
            //=
            if (s >= mTxtLen || mTxt[s++] != '=')
            {
                m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                return false;
            }

            //attr value
            Eat(ref s);
            if (s >= mTxtLen)
            {
                m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                return false;
            }
            c = mTxt[s];
            if (c == '\'')
            {
                ++s;
                // Values are scanned with tag parsing off, and a quote preceded by a backslash
                // does not end them.
                s = DataParse(s, "'", false);
                if (s >= mTxtLen || mTxt[s++] != '\'')
                {
                    m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                    return false;
                }
                attr.value = mData;
                mData = string.Empty;
                m_atom_stack[top].attr_list.Add(attr);
            }
            else if (c == '"')
            {
                ++s;
                s = DataParse(s, "\"", false);
                if (s >= mTxtLen || mTxt[s++] != '"')
                {
                    m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                    return false;
                }
                attr.value = mData;
                mData = string.Empty;
                m_atom_stack[top].attr_list.Add(attr);
            }
            else
            {
                m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                return false;
            }
        }
        if (!is_single_atom)
        {
            //start data
            ++i;
            if (i == 2)
            {
                ++i;
            }
            // The body is parsed with tags on, so nested tags push further atoms. The closing tag
            // is then read as "</", a letter run, optional spaces and '>'.
            int bodyStart = m_data_list.size;
            s = DataParse(s, "</", true);
            if (s >= mTxtLen || mTxt[s++] != '<' || mTxt[s++] != '/')
            {
                // The body's segments go too: the whole tag is read again as plain text.
                while (m_data_list.size > bodyStart)
                    m_data_list.RemoveAt(m_data_list.size - 1);
                m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                return false;
            }
            AttrNameParse(ref s);
            Eat(ref s);
            if (s >= mTxtLen || mTxt[s++] != '>')
            {
                while (m_data_list.size > bodyStart)
                    m_data_list.RemoveAt(m_data_list.size - 1);
                m_atom_stack.RemoveAt(m_atom_stack.size - 1);
                return false;
            }
        }
        else
        {
            // A self-closing tag has no body, so it adds one segment at the end of the list while
            // it is still on the stack.
            ResetData();
            AddDataSegment(m_data_list.size, false);
        }
        m_atom_stack.RemoveAt(m_atom_stack.size - 1);
        ret = s;
        return true;
    }

    void ResetData()
    {
        mDataLen = 0;
        mData = string.Empty;
    }

    /// <summary>
    /// Returns where scanning stopped: at the first unescaped endStr, or at the end of the text.
    /// With recursion_atom set, the text runs between tags become segments; without it, the final
    /// run is only left in mData for the caller.
    /// </summary>
    int DataParse(int s, string endStr, bool recursion_atom)
    {
        if (s >= mTxtLen)
        {
            return s;
        }

        //reentry index
        int index = m_data_list.size;

        bool is_null = string.IsNullOrEmpty(endStr);
       
        int b = s;
        int e = s;
        char cur_ch = mTxt[s];

        while (s < mTxtLen)
        {
            cur_ch = mTxt[s];
            if (!is_null && cur_ch == endStr[0])
            {
                // A backslash just before endStr escapes it. At the first position scanned, no
                // preceding char is checked.
                if (e != s)
                {
                    if (mTxt[s - 1] != '\\' && BeginWith(s, endStr))
                    {
                        break;
                    }
                }
                else if (BeginWith(s, endStr))
                {
                    break;
                }
            }
            int old_value = s;
            if (recursion_atom && AtomParse(s, ref s))
            {
                //atom open atom
                ToData(b, old_value);
                b = s;
                if (mDataLen != 0)
                {
                    AddDataSegment(index, false);
                }
                index = m_data_list.size;
            }
            else
            {
                ++s;
            }
        }

        if (b != s)
        {
            //数据
            ToData(b, s);
            if (recursion_atom && mDataLen != 0)
            {
                AddDataSegment(index, false);
            }
        }
        return s;
    }
}
