/*
 * Shifts ASCII letters by pseudo-random amounts drawn from a key-seeded System.Random and leaves
 * every other character unchanged. Encode and Decode call the same routine with opposite signs,
 * and both return the text untouched when TextEncrypt.Enabled is false.
 */
using System.Security.Cryptography;
using System.Text;
using System;

// 凯撒加密 
public class ROTEncrypt
{  
    public static string Do(string text, int key, int v)  
    {  
            // Seeding with the key repeats the shift sequence on both sides; a draw is taken only
            // for a letter, and letters stay letters of the same case, so Encode and Decode
            // consume draws at the same positions.
            System.Random roundSeedRandom = new System.Random(key);
            System.Text.StringBuilder result = new StringBuilder();  
            for (int i = 0; i < text.Length; i++)  
            {  
                 char character = Convert.ToChar(text.Substring(i, 1));  
                 int offset = (int)character;  
                // Next(1,26) yields 1..25, and the added 26 keeps the sum non-negative when v is
                // -1. Example: 'A' with draw 3 and v=1 becomes 65+(0+3+26)%26=68, 'D', and v=-1
                // maps it back to 65.
                if (offset >= 65 && offset <= 90)  
                    offset = 65 + (offset - 65 + v * roundSeedRandom.Next(1,26) + 26) % 26; 
                       
                // An uppercase result stays within 65..90, so this branch never shifts the same
                // character twice.
                if (offset >= 97 && offset <= 122)  
                    offset = 97 + (offset - 97 + v * roundSeedRandom.Next(1,26) + 26) % 26;  
                result.Append((char)offset);   
            }  
            return result.ToString();    
    }  
    /// <summary>  
    /// 加密方法
    /// </summary>  
    /// <param name="text">需要加密的原文</param>  
    /// <returns>加密后的密文</returns>  
    public static string Encode(string text)  
    {
        if(false == TextEncrypt.Enabled)
        {
            return text;
        }
        return Do(text, (int)TextEncrypt.Key, 1);
    }  

    /// <summary>  
    /// 解密方法
    /// </summary>  
    /// <param name="text">需要解密的原文</param>  
    /// <returns>解密后的明文</returns>  
    public static string Decode(string text)  
    {   
        if(false == TextEncrypt.Enabled)
        {
            return text;
        }
        return Do(text, (int)TextEncrypt.Key, -1);
    }  
}  
