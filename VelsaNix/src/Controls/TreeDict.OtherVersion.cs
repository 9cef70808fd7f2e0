/*
 * Maps emoticon codes to image file names read from an XML file in a Smileys folder beside the
 * program, and turns text into HTML with an img tag for each code. One lazily created instance
 * loads the table once and is shared. Parse and GetSmileyPath both look codes up in that table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using VelsaNix.Utilities;

namespace VelsaNix.Controls
{
    public class TreeDict
    {
        // define Singleton
        private static TreeDict m_Instance = null;
        private readonly string m_sSmileyPath;
        private readonly Dictionary<string, string> m_arrDict = new Dictionary<string, string>();
        private readonly string sItemFormat = "{0}";

		protected TreeDict()
        {
            m_sSmileyPath = VelsanixUtil.CurrentPath + "Smileys\\";
            DataSet ds = new DataSet();
            ds.ReadXml(m_sSmileyPath + "SmileysDict.xml");
            // Reads the second table of the XML, with the code in column 0 and the image file name
            // in column 1. A repeated code makes Add throw.
            DataTable tb = ds.Tables[1];
            foreach (DataRow row in tb.Rows)
            {
                m_arrDict.Add(row[0].ToString(), row[1].ToString());
            }
            // Spaces become %20 so the file URL in src stays valid.
            sItemFormat = "<img src='file://" + m_sSmileyPath.Replace(" ", "%20") + "{0}'></img>";
            tb.Dispose();
            ds.Dispose();
        }

        public static TreeDict Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new TreeDict();
                return TreeDict.m_Instance;
            }
        }

		public string Parse(string sData)
        {
			StringBuilder sb = new StringBuilder();
			int i = 0;
            while (i < sData.Length)
            {
                bool bFound = false;
                int j = 4;
                // Tries the longest code first, 4 down to 2 characters. For "a:-)b" with ":-)" in
                // the table, at i=1 ":-)b" fails and ":-)" matches.
                for (; j >= 2; --j)
                {
                    string s = sData.Substring(i, Math.Min(j, sData.Length - i));

                    if (m_arrDict.ContainsKey(s))
                    {
                        sb.Append(string.Format(sItemFormat, m_arrDict[s]));
                        bFound = true;
                        break;
                    }
                } // the end of the loop for j
                if (bFound)
                {
                    // j still holds the matched length, since the loop was left by break.
                    i += j;
                }
                else
                {
                    sb.Append(sData[i]);
                    ++i;
                }
            } // the end of the loop for i
			return sb.ToString();
		}

        public string GetSmileyPath(string sEmo)
        {
            if (m_arrDict.ContainsKey(sEmo))
            {
                string path = m_sSmileyPath + m_arrDict[sEmo];
                // Swaps the last three characters for "gif", so "smile.png" gives
                // "...Smileys\smile.gif".
                return path.Substring(0, path.Length - 3) + "gif";
            }
            else 
                return "";
        }
    }
}
