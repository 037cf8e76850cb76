/*
 * Scrambles and unscrambles byte buffers with a keyed stream built on a fixed 1280-entry table. It
 * also loads bundles and text that carry an 8-byte header. The table is filled once, lazily,
 * before the first cipher or hash call. Each whole 4-byte word is XORed with a value derived from
 * seed and a running seed2, which is fed back from the plaintext word; encrypting and decrypting
 * must therefore use the same seed. The loaders check the header, strip it and decrypt the rest
 * with TextEncrypt.Key, or otherwise load the file as it is.
 */
using UnityEngine;

using System.IO;
using System;

/// <summary>
/// 客户端数据加密类
/// 目前用于文本加密和assetbundle的加解密
/// </summary>
public class DataEncrypt
{
    /// <summary>
    /// Holds five blocks of 256 entries. The ciphers read only the last block, which starts at
    /// 0x400; HashString picks a block through its type argument.
    /// </summary>
    static uint[] mCryptTable = new uint[0x500];
    static bool m_is_init = false;
    static byte[] EncryptFileHeader = new byte[8];

    /// <summary>
    /// GetBytes returns this same array on every call, so its bytes stay valid only until the next
    /// call.
    /// </summary>
    static byte[] bytes4int = new byte[4];
    public static DataEncrypt dataEncrypt = new DataEncrypt();

    /// <summary>  
    /// 准备加解密密匙  
    /// </summary>  
    public static void InitCryptTable()
    {
        // Each entry combines two successive steps of one linear congruential sequence: the low 16
        // bits of the first step become the high half and those of the second become the low half.
        // index2 walks index1, index1 + 0x100, up to index1 + 0x400, so all 1280 slots get set.
        // The table takes no input and is identical on every run.
        uint seed = 0x00100001, index1 = 0, index2 = 0, i;
        for (index1 = 0; index1 < 0x100; index1++)
        {
            for (index2 = index1, i = 0; i < 5; i++, index2 += 0x100)
            {
                uint temp1, temp2;
                seed = (seed * 125 + 3) % 0x2AAAAB;
                temp1 = (seed & 0xFFFF) << 0x10;
                seed = (seed * 125 + 3) % 0x2AAAAB;
                temp2 = (seed & 0xFFFF);
                mCryptTable[index2] = (temp1 | temp2);
            }
        }
        m_is_init = true;
    }

    public static uint ToUInt32(ref byte[] value, int startIndex)
    {
        if (value == null)
        {
            Debugger.logWarning("ToUInt32 value is null");
            return 0;
        }


        // The cast to uint turns a negative startIndex into a huge value, so negatives fail here
        // too. All three failures return 0, which callers cannot tell apart from a real zero word.
        if ((uint)startIndex >= (uint)value.Length)
        {
            Debugger.logWarning("ToUInt32 startIndex is bigger than value length");
            return 0;
        }


        if (startIndex > value.Length - 4)
        {
            Debugger.logWarning("ToUInt32 tartIndex is bigger than 4");
            return 0;
        }

        // Both branches read in the host's own byte order. On a little-endian machine, bytes 01 00
        // 00 00 give 1, matching what GetBytes writes.
        if (BitConverter.IsLittleEndian == true)
        {
            return (((uint)value[startIndex + 0])) | ((uint)value[startIndex + 1] << 8) | ((uint)value[startIndex + 2] << 16) | ((uint)value[startIndex + 3] << 24);
        }
        else
        {
            return (((uint)value[startIndex + 0]) << 24) | ((uint)value[startIndex + 1] << 16) | ((uint)value[startIndex + 2] << 8) | ((uint)value[startIndex + 3]);
        }
    }  

    public static byte[] GetBytes(uint value)
    {
        return GetBytes((int)value);
    }

    /// <summary>
    /// Writes the int into the shared bytes4int array through a pointer, in host byte order; this
    /// needs unsafe code to be allowed.
    /// </summary>
    public static byte[] GetBytes(int value)
    {
        unsafe
        {
            fixed (byte* numRef = DataEncrypt.bytes4int)
            {
                *(int*)numRef = value;
            }
        }
        return bytes4int;
    }
    
    /// <summary>  
    /// 加密算法一,修改版 
    /// </summary>  
    public void EncryptHashTableData(ref byte[] pData, uint seed)
    {
        if (m_is_init == false)
            InitCryptTable();

        uint seed2 = 0xEEEEEEEE, temp;
        MemoryStream stream = new MemoryStream(pData);

        byte[] bytes4 = new byte[4];

        // Only whole 4-byte words are processed. A 10-byte buffer has words at offsets 0 and 4,
        // and its last 2 bytes stay as they are; buffers shorter than 4 bytes pass through
        // unchanged.
        for (int i = pData.Length; i >= 4; i -= 4)
        {
            seed2 += mCryptTable[0x400 + (seed & 0xFF)];

            stream.Read(bytes4, 0, 4);
            temp = ToUInt32(ref bytes4, 0) ^ (seed + seed2);

            seed = ((~seed << 0x15) + 0x11111111) | (seed >> 0x0B);

            // MemoryStream writes straight into pData, so this read must come before the write
            // below. It still sees the original plaintext word, which is the same value the
            // decrypt side recovers as temp.
            seed2 = ToUInt32(ref pData, pData.Length - i) + seed2 + (seed2 << 5) + 3;

            stream.Position -= 4;

            stream.Write(DataEncrypt.GetBytes(temp), 0, 4);
        }
        
        stream.Position = 0;
        stream.Read(pData, 0, pData.Length);
        stream.Close();
    }

    /// <summary>  
    /// 解密算法,修改版  
    /// </summary>  
    public void DecryptHashTableData(ref byte[] pData, uint seed)
    {
        if (m_is_init == false)
            InitCryptTable();

        uint seed2 = 0xEEEEEEEE, temp;
        MemoryStream stream = new MemoryStream(pData);


        byte[] bytes4 = new byte[4];

        for (int i = pData.Length; i >= 4; i -= 4)
        {
            seed2 += mCryptTable[0x400 + (seed & 0xFF)];

            stream.Read(bytes4, 0, 4);
            temp = ToUInt32(ref bytes4, 0) ^ (seed + seed2);

            seed = ((~seed << 0x15) + 0x11111111) | (seed >> 0x0B);

            // Feeds the recovered plaintext back, mirroring the encrypt side. That makes this
            // method the inverse of EncryptHashTableData for the same seed.
            seed2 = temp + seed2 + (seed2 << 5) + 3;

            stream.Position -= 4;

            stream.Write(DataEncrypt.GetBytes(temp), 0, 4);     
        }

        stream.Position = 0;
        stream.Read(pData, 0, pData.Length);

        stream.Close();
    }

    /// <summary>  
    /// 加密算法,Wow通用算法  
    /// </summary>  
    public unsafe static void EncryptDataAsWow(ref byte[] pData, uint dataLen, uint seed)
    {
        if (m_is_init == false)
            InitCryptTable();

        uint seed2 = 0xEEEEEEEE, temp;       

        MemoryStream stream = new MemoryStream(pData);

        byte[] bytes4 = new byte[4];
        byte[] bExCryptKey = new byte[4];

        for (int i = pData.Length; i >= 4; i -= 4)
        {
            seed2 += mCryptTable[0x400 + (seed & 0xFF)];

            stream.Read(bytes4, 0, 4);
            temp = ToUInt32(ref bytes4, 0) ^ (seed + seed2);

            seed = ((~seed << 0x15) + 0x11111111) | (seed >> 0x0B);

            seed2 = ToUInt32(ref pData, pData.Length - i) + seed2 + (seed2 << 5) + 3;

            stream.Position -= 4;

            // Writes through a local array instead of the shared GetBytes buffer; the output
            // equals EncryptHashTableData's for the same seed.
            fixed (byte* numRef = bExCryptKey)
            {
                *(int*)numRef = (int)temp;
            }

            stream.Write(bExCryptKey, 0, 4);            
        }

        stream.Position = 0;
        stream.Read(pData, 0, pData.Length);

        stream.Close();        
    }

    /// <summary>  
    /// 解密算法,Wow通用算法  
    /// </summary>  
    public static void DecryptDataAsWow(ref byte[] pData, uint dataLen, uint seed)
    {
        if (m_is_init == false)
            InitCryptTable();

        uint seed2 = 0xEEEEEEEE, temp;

        MemoryStream stream = new MemoryStream(pData);

        byte[] bytes4 = new byte[4];

        for (int i = pData.Length; i >= 4; i -= 4)
        {
            seed2 += mCryptTable[0x400 + (seed & 0xFF)];

            stream.Read(bytes4, 0, 4);
            temp = ToUInt32(ref bytes4, 0) ^ (seed + seed2);

            seed = ((~seed << 0x15) + 0x11111111) | (seed >> 0x0B);

            // Runs the same steps as DecryptHashTableData, so either decrypt method reverses
            // either encrypt method.
            seed2 = temp + seed2 + (seed2 << 5) + 3;

            stream.Position -= 4;

            stream.Write(DataEncrypt.GetBytes(temp), 0, 4);
        }

        stream.Position = 0;
        stream.Read(pData, 0, pData.Length);

        stream.Close(); 
    }
    /// <summary>  
    /// 哈希算法,Wow.exe通用算法  
    /// </summary>  
    public static uint HashString(uint type, string str_in)
    {
        // 必须先初始化数据,加密/解密时计算密钥  
        if (m_is_init == false)
            InitCryptTable();

        // 预定义变量  
        uint seed1 = 0x7fed7fed, seed2 = 0xeeeeeeee, ch;

        // 计算密钥  
        for (int i = 0; i < str_in.Length; i++)
        {
            ch = (uint)str_in[i];
            // The block index is 256 × type plus the character code: type 1 with 'A' (65) reads
            // entry 321. Any sum of 1280 or more falls outside the table and throws. Letters are
            // not case-folded.
            seed1 = mCryptTable[(type << 8) + ch] ^ (seed1 + seed2);
            seed2 = ch + seed1 + seed2 + (seed2 << 5) + 3;
        }
        // 返回密钥  
        return seed1;
    }

    /// <summary>
    /// 根据加密的数据去读返回解密的原始数据
    /// </summary>
    /// <param name="bytes">所有的加载文件必须以字节数组的形式,因为protobuff的解析是通过序列化为字节数组的形式来反序列化的</param>
    public static void LoadEncryptBuffer(ref byte[] bytes)
    {

        // 8个字节以下的文件都不需要解密
        if (bytes.Length < 9)
            return;

        // Drops the header without checking it and decrypts the rest: a 20-byte input becomes 12
        // bytes, and the caller's reference now points at the new array. Inputs under 9 bytes come
        // back untouched.
        byte[] data = new byte[bytes.Length - 8];
        Buffer.BlockCopy(bytes, 8, data, 0, bytes.Length - 8);
        dataEncrypt.DecryptHashTableData(ref data, TextEncrypt.Key);
        bytes = data;
        
    }
    public static bool LoadEncryptBufferFromMemory(ref byte[] fileBuffer)
    {
        // Decrypts only when decryption is enabled, the buffer is longer than 8 bytes and the
        // header matches. Otherwise the buffer is left alone, and false tells the caller to treat
        // it as plain data.
        if (TextEncrypt.Enabled && fileBuffer.Length > 8 && IsBufferEncrypt(ref fileBuffer))
        {
            Array.Copy(fileBuffer, 8, fileBuffer, 0, (fileBuffer.Length - 8));
            // After the body is shifted to the front, Array.Resize replaces the caller's array
            // with a copy 8 bytes shorter.
            Array.Resize<byte>(ref fileBuffer, (fileBuffer.Length - 8));
            dataEncrypt.DecryptHashTableData(ref fileBuffer, TextEncrypt.Key);
            return true;
        }
        return false;
    }

    public static AssetBundleCreateRequest LoadBundleFromEncryptFileAsync(string path)
    {
        AssetBundleCreateRequest assetBundleCreateRequest = null;
        byte[] fileBuffer = null;

        // Falls back to loading straight from disk whenever the file is not a tagged, decryptable
        // file under Application.streamingAssetsPath.
        if (LoadEncryptBufferByPath(path, ref fileBuffer))
        {
            assetBundleCreateRequest = AssetBundle.LoadFromMemoryAsync(fileBuffer);
        }
        else
        {
            assetBundleCreateRequest = AssetBundle.LoadFromFileAsync(path);
        }
        return assetBundleCreateRequest;
    }

    public static AssetBundle LoadBundleFromEncryptFile(string path)
    {
        AssetBundle assetbundle = null;
        byte[] fileBuffer = null;
        if (LoadEncryptBufferByPath(path, ref fileBuffer))
        {
            assetbundle = AssetBundle.LoadFromMemory(fileBuffer);
        }
        else
        {
            assetbundle = AssetBundle.LoadFromFile(path);
        }
        return assetbundle;
    }

    public static bool LoadEncryptBufferByPath(string path, ref byte[] fileBuffer)
    {
        var isOK = false;
        if (TextEncrypt.Enabled && path.Contains(Application.streamingAssetsPath))
        {
            var fs = File.OpenRead(path);
            if (fs!=null)
            {
                fs.Seek(0, SeekOrigin.End);
                var size = fs.Position;
                if (size > 0x7FFFFFFF)
                {
                    QLog.LogError("LoadFromFile: Assetbundle File is too large  {0}ll!!", path);
                }
                // Files of 8 bytes or fewer have no body, and sizes beyond int.MaxValue cannot fit
                // in one byte array, so both are skipped and isOK stays false.
                if (size>8 && size<= 0x7FFFFFFF)
                {                    
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.Read(DataEncrypt.EncryptFileHeader, 0, DataEncrypt.EncryptFileHeader.Length);

                    if (DataEncrypt.IsBufferEncrypt(ref DataEncrypt.EncryptFileHeader))
                    {
                        fileBuffer = new byte[size - 8];
                        fs.Read(fileBuffer, 0, (int)size - 8);
                        DataEncrypt.dataEncrypt.DecryptHashTableData(ref fileBuffer, TextEncrypt.Key);
                        isOK = true;
                    }
                }
                fs.Close();
            }
        }
        return isOK;
    }

    public static bool IsBufferEncrypt(ref byte[] bytes)
    {
        if (bytes.Length >= 8)
        {
            // Bytes 0-3 and 4-7 are assembled as two little-endian 32-bit values, independent of
            // host byte order. The first must equal 8888 and the second must equal
            // TextEncrypt.Key; only the first 8 bytes are examined.
            int tag = bytes[0] | (bytes[1] << 8) | (bytes[2] << 0x10) | (bytes[3] << 0x18);
            uint dataSize = (uint)(bytes[4] | (bytes[5] << 8) | (bytes[6] << 0x10) | (bytes[7] << 0x18));

            if (tag == 8888 && dataSize == TextEncrypt.Key)
            {
                return true;
            }

        }
        return false;
    }
}
/// <summary>
/// 文本加密类
/// </summary>
public class TextEncrypt
{
    /// <summary>
    /// Acts both as the seed for every decrypt call here and as the value the header's second field
    /// must match.
    /// </summary>
    public static uint Key = 1000;
    /// <summary>
    /// While false, LoadEncryptBufferFromMemory, LoadEncryptBufferByPath and the JsonHelper string
    /// parsers skip decryption.
    /// </summary>
    public static bool Enabled = false;
}
