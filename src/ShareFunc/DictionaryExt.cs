/*
 * Finds a dictionary value by key, with optional case-insensitive matching, by scanning entries in
 * order instead of using the dictionary's hashed lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ShareFunc
{
    public static class DictionaryExt
    {
        /// <summary>
        /// 取得指定鍵值的值。
        /// </summary>
        /// <param name="pDictionary">資料集合。</param>
        /// <param name="pKey">鍵值。</param>
        /// <param name="pIgnoreCase">是否忽略大小寫。</param>
        /// <returns>回傳鍵值的值，找不到時為 null。</returns>
        public static string GetValue(this Dictionary<string, string> pDictionary, string pKey, bool pIgnoreCase)
        {
            var comparison = pIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // With no match, FirstOrDefault yields a default pair whose Value is null; with
            // ignore-case and keys "A" and "a", the first enumerated wins.
            return pDictionary.FirstOrDefault(item => string.Equals(item.Key, pKey, comparison)).Value;
        }
    }
}
