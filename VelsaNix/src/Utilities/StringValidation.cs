/*
 * Static string helpers for user-entered text: nickname and group-name rules, masking of listed
 * words with asterisks, and stripping Vietnamese diacritics by mapping each accented letter to its
 * base letter. The mapping table is built on first access to ListCharMapping and kept in a static
 * field for later calls. Apart from that table and the public word list, the methods share no
 * state.
 */
using System;
using System.Collections.Generic;

namespace VelsaNix.Utilities
{
    public static class StringValidation
    {
        /// <summary>
        /// Accepts 1 to 16 characters, all ASCII letters A–Z or a–z; a digit, space, dot,
        /// underscore or accented letter fails the final loop, e.g. "Nam" passes and "Nam2" fails.
        /// StartsWith runs before the length check, so sNick must not be null.
        /// </summary>
        public static bool IsValidNick(string sNick)
        {
            if (sNick.StartsWith("."))
                return false;
            if (sNick.StartsWith("_"))
                return false;
            if (sNick.Length == 0)
                return false;
            if (sNick.StartsWith(" "))
                return false;
            if (sNick.EndsWith(" "))
                return false;
            if (sNick.Length > 16)
                return false;

            for (int i = 0; i < 9; i++)
            {
                if (sNick.StartsWith(i.ToString()))
                    return false;
            }

            for (int i = 0; i < sNick.Length; i++)
            {
                char c = sNick[i];
                if ('A' > c || c > 'Z')
                {
                    if ('a' > c || c > 'z')
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Public and mutable, so callers can change the list FilterBadWord checks. Entries are
        /// compared against lower-cased input, so only lower-case entries can match.
        /// </summary>
        public static string[] strBadwords = new string[] { "sex", "l0n", "djt", "dit", "di me", "du m",
            "con cac", "chet me", "dj me", "chet me", "fuck", "shit"};
        public static string FilterBadWord(string sOriginalString)
        {
            // Searches a lower-cased copy and edits the original at the same index, keeping both
            // strings in step because each swap changes the length; e.g. "Sex ed" becomes "***
            // ed". Each word is replaced at its first occurrence only, and untouched text keeps
            // its casing.
            string sCompareString = sOriginalString.ToLower();
            for (int i = 0; i < strBadwords.Length; i++)
            {
                int j = sCompareString.IndexOf(strBadwords[i]);
                if (j >= 0)
                {
                    sOriginalString = sOriginalString.Substring(0, j) + "***"
                        + sOriginalString.Substring(j + strBadwords[i].Length);
                    sCompareString = sCompareString.Substring(0, j) + "***"
                        + sCompareString.Substring(j + strBadwords[i].Length);
                }
            }
            return sOriginalString;
        }

        /// <summary>
        /// return false when: sGroupName is empty, starts with space,ends with spaces
        /// or contains weird chars (except [a-z] + [0-9] + _ +.)
        /// </summary>
        /// <param name="sGroupName">group name</param>
        /// <returns>true if valid</returns>
        public static bool IsValidGroupName(string sGroupName)
        {
            // Digits, underscores and dots are allowed anywhere, upper-case letters pass too, and
            // there is no length limit; e.g. "my_group.2" passes and "my group" fails on the
            // space.
            if (sGroupName.Length == 0)
                return false;
            if (sGroupName.StartsWith(" "))
                return false;
            if (sGroupName.EndsWith(" "))
                return false;
            for (int i = 0; i < sGroupName.Length; i++)
            {
                char c = sGroupName[i];
                if ('A' > c || c > 'Z')
                {
                    if ('a' > c || c > 'z')
                    {
                        if (c != '_' && c != '.')
                        {
                            if ('0' > c || c > '9')
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Built on first use of ListCharMapping; each array holds a base letter at index 0
        /// followed by its accented forms.
        /// </summary>
        private static List<char[]> m_sCharMapping;
        public static List<char[]> ListCharMapping
        {
            get
            {
                if (m_sCharMapping == null) CreateListCharMapping();
                return m_sCharMapping;
            }
        }

        private static void CreateListCharMapping()
        {
            m_sCharMapping = new List<char[]>();
            // Lower- and upper-case groups are kept apart so that stripping keeps the case, e.g.
            // 'Ấ' maps to 'A' and 'ấ' to 'a'.
            char[] a = new char[] { 'a', 'ă', 'â', 'à', 'ằ', 'ầ', 'á', 'ắ', 'ấ', 'ả', 'ẳ', 'ẩ', 
                'ã', 'ẵ', 'ẫ', 'ạ', 'ặ', 'ậ' };
            char[] A = new char[] { 'A', 'Ă', 'Â', 'À', 'Ằ', 'Ầ', 'Á', 'Ắ', 'Ấ', 'Ả', 'Ẳ', 'Ẩ',
                'Ã', 'Ẵ', 'Ẫ', 'Ạ', 'Ặ', 'Ậ' };

            char[] e = new char[] { 'e', 'ê', 'è', 'ề', 'é', 'ế', 'ẻ', 'ể', 'ẽ', 'ễ', 'ẹ', 'ệ' };
            char[] E = new char[] { 'E', 'Ê', 'È', 'Ề', 'É', 'Ế', 'Ẻ', 'Ể', 'Ẽ', 'Ễ', 'Ẹ', 'Ệ' };

            char[] o = new char[] { 'o', 'ô', 'ơ', 'ò', 'ồ', 'ờ', 'ó', 'ố', 'ớ', 'ỏ', 'ổ', 'ở',
                'õ', 'ỗ', 'ỡ', 'ọ', 'ộ', 'ợ' };
            char[] O = new char[] { 'O', 'Ô', 'Ơ', 'Ò', 'Ồ', 'Ờ', 'Ó', 'Ố', 'Ớ', 'Ỏ', 'Ổ', 'Ở',
                'Õ', 'Ỗ', 'Ỡ', 'Ọ', 'Ộ', 'Ợ' };

            
            char[] i = new char[] { 'i', 'ì', 'í', 'ỉ', 'ĩ', 'ị' };
            char[] I = new char[] { 'I', 'Ì', 'Í', 'Ỉ', 'Ĩ', 'Ị' };

            char[] u = new char[] { 'u', 'ư', 'ù', 'ừ', 'ú', 'ứ', 'ủ', 'ử', 'ũ', 'ữ', 'ụ', 'ự' };
            char[] U = new char[] { 'U', 'Ư', 'Ù', 'Ừ', 'Ú', 'Ứ', 'Ủ', 'Ử', 'Ũ', 'Ữ', 'Ụ', 'Ự' };

            char[] y = new char[] { 'y', 'ỳ', 'ý', 'ỷ', 'ỹ', 'ỵ' };
            char[] Y = new char[] { 'Y', 'Ỳ', 'Ý', 'Ỷ', 'Ỹ', 'Ỵ' };
            // 'đ' is a letter of its own rather than an accented d, but it is folded to 'd' as
            // well.
            char[] d = new char[] { 'd', 'đ' };
            char[] D = new char[] { 'D', 'Đ' };

            m_sCharMapping.Add(a);
            m_sCharMapping.Add(A);
            m_sCharMapping.Add(e);
            m_sCharMapping.Add(E);
            m_sCharMapping.Add(o);
            m_sCharMapping.Add(O);
            m_sCharMapping.Add(i);
            m_sCharMapping.Add(I);
            m_sCharMapping.Add(u);
            m_sCharMapping.Add(U);
            m_sCharMapping.Add(y);
            m_sCharMapping.Add(Y);
            m_sCharMapping.Add(d);
            m_sCharMapping.Add(D);
           
        }
        /// <summary>
        /// Each character is looked up in every group and, on a match, replaced by that group's
        /// index-0 letter; characters in no group, such as digits or 'b', pass through unchanged.
        /// E.g. "Đường" becomes "Duong". The result is built by string concatenation, one character
        /// at a time.
        /// </summary>
        public static string RemovedSignString(string sOriginal)
        {
            string s = string.Empty;
            for (int i = 0; i < sOriginal.Length; i++)
            {
                char c = sOriginal[i];
                int j = 0;
                while (j < ListCharMapping.Count)
                {
                    for (int k = 0; k < ListCharMapping[j].Length; k++)
                        {
                            if (c.Equals(ListCharMapping[j][k]))
                            {
                                c = ListCharMapping[j][0];
                                // The break leaves only the inner loop, so the outer loop still
                                // checks the remaining groups; this has no effect because a base
                                // letter appears in no other group.
                                break;
                            }
                        }
                    j++;
                }
                s += c;
            }
            return s;
        }
    }
}
