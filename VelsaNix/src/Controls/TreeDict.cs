/*
 * Loads a table of smiley codes and image file names from an XML file under the application's
 * Smileys folder, and turns chat text into HTML with those images. The single shared instance is
 * built lazily on first use of Instance. At each position, Parse tries the longest code first, 4
 * characters, then 3, then 2. A match becomes an img tag that points at the smiley file; any other
 * character is copied unchanged. GetSmileyPath maps one code to the full path of its file, with
 * the file's ending changed.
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
        #region Instance & Constructor

        private static TreeDict m_Instance = null;

        private readonly String m_sSmileyPath;

        private readonly Dictionary<String, String> m_arrDict = new Dictionary<String, String>();
        /// <summary>
        /// The initializer is replaced in the constructor once the folder path is known, so the
        /// value given here is never used by Parse.
        /// </summary>
        private readonly String sItemFormat = "{0}";

        protected TreeDict()
        {
            m_sSmileyPath = VelsanixUtil.CurrentPath + "Smileys\\";

            DataSet set = new DataSet();
            set.ReadXml(m_sSmileyPath + "SmileysDict.xml");
            // Reads the second table the XML produces; column 0 of each row is the code and column
            // 1 is the image file name.
            DataTable tab = set.Tables[1];
            foreach(DataRow row in tab.Rows)
            {
                // Dictionary.Add throws if the file lists the same code twice, so construction
                // fails on a duplicate.
                m_arrDict.Add(row[0].ToString(), row[1].ToString());
            }
            // Spaces in the folder path become %20 so that the file URL inside src stays one
            // token; {0} later receives the file name.
            sItemFormat = "<img src='file://" + m_sSmileyPath.Replace(" ", "%20") + "{0}'></img>";

            tab.Dispose();
            set.Dispose();
        }

        public static TreeDict Instance
        {
            get
            {
                if(m_Instance == null)
                {
                    m_Instance = new TreeDict();
                }
                return m_Instance;
            }
        }

        #endregion

        public String Parse(String sData)
        {
            StringBuilder builder = new StringBuilder();
            for(int i = 0; i < sData.Length;)
            {
                bool bMatched = false;
                int j;
                for (j = 4; j >= 2; j--)
                {
                    // Near the end of the text, Math.Min shortens the piece, so with 3 characters
                    // left both j=4 and j=3 test the same 3-character tail. Codes of one character
                    // are never tried.
                    String substr = sData.Substring(i, Math.Min(j, sData.Length - i));
                    
                    if (m_arrDict.ContainsKey(substr))
                    {
                        builder.Append(String.Format(sItemFormat, m_arrDict[substr]));
                        bMatched = true;
                        break;
                    }
                }
                if (bMatched)
                {
                    // Example: in "a:-)b", if ":-)" is a code, at i=1 the 4-character piece ":-)b"
                    // fails, ":-)" matches at j=3, and i moves to 4.
                    i += j;
                }
                else
                {
                    builder.Append(sData[i]);
                    i++;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// The smiley codes, in the order of the file.
        /// </summary>
        public ICollection<String> Codes
        {
            get { return m_arrDict.Keys; }
        }

        public String GetSmileyPath(String sEmo)
        {
            if (m_arrDict.ContainsKey(sEmo))
            {
                String path = m_sSmileyPath + m_arrDict[sEmo];
                // Swaps the last three characters of the file name, so "smile.png" gives
                // ".../Smileys/smile.gif". An unknown code gives an empty string.
                return path.Substring(0, path.Length - 3) + "gif";
            }
            return "";
        }
    }
}
