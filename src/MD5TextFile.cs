using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// A text file written with the MD5 checksum of its data on the first line. LoadData accepts the
/// data only when the checksum matches it, so an edited or damaged file is refused.
/// </summary>
public class MD5TextFile
{
    string m_Data = string.Empty;
    string m_Checksum = string.Empty;
    bool m_DataLoaded = false;

    public void GenerateData(string data)
    {
        m_Data = data;
        m_Checksum = GetChecksum(data);
    }

    public void WriteData(string path)
    {
        File.WriteAllText(path, m_Checksum + "\n" + m_Data);
    }

    /// <summary>
    /// A missing file, or one whose checksum does not match its data, leaves nothing loaded.
    /// </summary>
    public void LoadData(string path)
    {
        m_DataLoaded = false;
        if (!File.Exists(path))
        {
            return;
        }

        string text = File.ReadAllText(path);
        int split = text.IndexOf('\n');
        if (split < 0)
        {
            return;
        }

        string checksum = text.Substring(0, split);
        string data = text.Substring(split + 1);
        if (checksum == GetChecksum(data))
        {
            m_Checksum = checksum;
            m_Data = data;
            m_DataLoaded = true;
        }
    }

    public bool IsDataLoaded()
    {
        return m_DataLoaded;
    }

    public string GetData()
    {
        return m_Data;
    }

    static string GetChecksum(string data)
    {
        using (MD5 md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(data))).Replace("-", "").ToLowerInvariant();
        }
    }
}
