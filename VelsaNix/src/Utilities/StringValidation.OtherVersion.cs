/*
 * Checks nicknames and group names one character at a time, masks listed words in text, and strips
 * Vietnamese diacritics by mapping accented letters to their base letters. The diacritic table is
 * built lazily on the first read of ListCharMapping and kept in a static field shared by every
 * caller. RemovedSignString reads it only through that property, so no setup call is needed first.
 */
using System;
using System.Collections.Generic;

namespace VelsaNix.Utilities
{
    public static class StringValidation
    {
        /// <summary>
        /// FilterBadWord searches for these entries in a lowercased copy of the text, so an entry
        /// containing uppercase letters can never match; entries are tried in array order.
        /// </summary>
        public static string[] strBadwords = {"sex","l0n","djt","dit",
            "di me","du m","con cac","chet me","dj me","chet me","fuck","shit" };

        private static List<char[]> m_sCharMapping;
        /// <summary>
        /// Accepts only 1 to 16 ASCII letters, for example "Ann" passes, "Ann1" fails at '1' and a
        /// 17-letter name fails the length check. A null argument throws at the first StartsWith
        /// call.
        /// </summary>
        public static bool IsValidNick(string sNick)
        {
            if (sNick.StartsWith(".")) return false;
            if (sNick.StartsWith("_")) return false;
            // An empty string gets past the StartsWith and EndsWith checks above, because they
            // return false on it, and is rejected here.
            if (sNick.Length == 0) return false;
            if (sNick.StartsWith(" ")) return false;
            if (sNick.EndsWith(" ")) return false;
            if (sNick.Length > 16) return false;
            // Digits 0 to 8 are tested here; a leading '9' is still rejected by the letter loop
            // below.
            for (int i = 0; i < 9; i++)
            {
                if (sNick.StartsWith(i.ToString())) return false;
            }

            int i2 = 0;
            while (i2 < sNick.Length)
            {
                char c = sNick[i2];
                if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z')
                {
                    i2++;
                    continue;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indexes found in the lowercase copy are applied to the original, which works because the
        /// two strings have the same length. Both strings get the same edit, so they stay aligned
        /// for later words. Only the first occurrence of each word is masked: "Fuck fuck" becomes
        /// "*** fuck".
        /// </summary>
        public static string FilterBadWord(string sOriginalString)
        {
            string sCompareString = sOriginalString.ToLower();
            for(int i = 0; i < strBadwords.Length; i++)
            {
                int index = sCompareString.IndexOf(strBadwords[i]);
                if (index >= 0)
                {
                    // The whole word becomes three asterisks whatever its length, e.g. "dit" in "a
                    // dit b" gives "a *** b" and "fuck" shortens the text by one character.
                    sOriginalString = sOriginalString.Substring(0, index) + "***" +
                        sOriginalString.Substring(index + strBadwords[i].Length);
                    sCompareString = sCompareString.Substring(0, index) + "***" + 
                        sCompareString.Substring(index + strBadwords[i].Length);
                }
            }
            return sOriginalString;
        }

        /// <summary>
        /// Letters, digits, '_' and '.' are allowed anywhere, with no length limit, so "team_1.a"
        /// passes. A space is never allowed, so it fails the loop even without the start and end
        /// checks.
        /// </summary>
        public static bool IsValidGroupName(string sGroupName)
        {
            if (sGroupName.Length == 0) return false;
            if (sGroupName.StartsWith(" ")) return false;
            if (sGroupName.EndsWith(" ")) return false;

            int i = 0;
            while (i < sGroupName.Length)
            {
                char c = sGroupName[i];
                if (c >= 'A' && c <= 'Z' ||
                    c >= 'a' && c <= 'z' ||
                    c == '_' ||
                    c == '.' ||
                    c >= '0' && c <= '9') 
                {
                    i++; continue; 
                }
                return false;
            }

            return true;
        }

        public static List<char[]> ListCharMapping
        {
            get 
            {
                // Built on the first read only; later reads return the same list.
                if (m_sCharMapping == null) CreateListCharMapping();
                return m_sCharMapping;
            }
        }

        /// <summary>
        /// Adds 14 arrays in lowercase and uppercase pairs for a, e, o, i, u, y and d. Element 0 of
        /// each array is the plain letter that every element maps to.
        /// </summary>
        private static void CreateListCharMapping()
        {
            m_sCharMapping = new List<char[]>();
            char[] chLessA = {'a', 'ă','â','à','ằ','ầ','á','ắ','ấ','ả','ẳ','ẩ','ã',
                                 'ẵ','ẫ','ạ','ặ','ậ'};
            char[] chLessE = {'e', 'ê' ,'è','ề','é','ế','ẻ','ể','ẽ','ễ','ẹ','ệ'};
            char[] chLessO = {'o','ô','ơ','ò','ồ','ờ','ó','ố','ớ','ỏ','ổ','ở','õ','ỗ','ỡ','ọ',
                                'ộ','ợ'};
            char[] chLessI = {'i', 'ì','í','ỉ','ĩ','ị'};
            char[] chLessU = {'u', 'ư','ù','ừ','ú','ứ','ủ','ử','ũ','ữ','ụ','ự'};
            char[] chLessY = {'y', 'ỳ','ý','ỷ','ỹ','ỵ'};
            char[] chLessD = {'d','đ'};

            char[] chHighA = {'A', 'Ă','Â','À','Ằ','Ầ','Á','Ắ','Ấ','Ả','Ẳ','Ẩ','Ã',
                           'Ẵ','Ẫ','Ạ','Ặ','Ậ'};
            
            char[] chHighE = {'E', 'Ê' ,'È','Ề','É','Ế','Ẻ','Ể','Ẽ','Ễ','Ẹ','Ệ'};
            
            char[] chHighO = {'O','Ô','Ơ','Ò','Ồ','Ờ','Ó','Ố','Ớ','Ỏ','Ổ','Ở','Õ','Ỗ','Ỡ','Ọ',
                                'Ộ','Ợ'};
            
            char[] chHighI = {'I', 'Ì','Í','Ỉ','Ĩ','Ị'};
            
            char[] chHighU = {'U', 'Ư','Ù','Ừ','Ú','Ứ','Ủ','Ử','Ũ','Ữ','Ụ','Ự'};
            
            char[] chHighY = {'Y', 'Ỳ','Ý','Ỷ','Ỹ','Ỵ'};
                        
            char[] chHighD = {'D','Đ'};

            m_sCharMapping.Add(chLessA);
            m_sCharMapping.Add(chHighA);

            m_sCharMapping.Add(chLessE);
            m_sCharMapping.Add(chHighE);

            m_sCharMapping.Add(chLessO);
            m_sCharMapping.Add(chHighO);

            m_sCharMapping.Add(chLessI);
            m_sCharMapping.Add(chHighI);

            m_sCharMapping.Add(chLessU);
            m_sCharMapping.Add(chHighU);

            m_sCharMapping.Add(chLessY);
            m_sCharMapping.Add(chHighY);

            m_sCharMapping.Add(chLessD);
            m_sCharMapping.Add(chHighD);
        }


        /// <summary>
        /// Each character is compared with every entry of every array and replaced by element 0 of
        /// the array that holds it. Characters found in no array are kept, so "Đà Nẵng!" becomes
        /// "Da Nang!".
        /// </summary>
        public static string RemovedSignString(string sOriginal)
        {
            string resultString = string.Empty;

            for (int i = 0; i < sOriginal.Length; i++)
            {
                char c = sOriginal[i];
                for (int j = 0; j < ListCharMapping.Count; j++)
                {
                    for(int k = 0; k < ListCharMapping[j].Length; k++)
                    {
                        if (c.Equals(ListCharMapping[j][k]))
                        {
                            // The break leaves only the inner loop. Later arrays still see the
                            // replaced base letter, but no base letter appears in another array,
                            // so the result does not change.
                            c = ListCharMapping[j][0]; break;
                        }
                    }
                    
                }
                resultString += c;
            }

            return resultString;
        }
    }
}
