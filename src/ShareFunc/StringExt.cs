using System;

namespace ShareFunc
{
    public static class StringExt
    {
        /// <summary>
        /// 將字串轉為列舉值。
        /// </summary>
        /// <typeparam name="T">列舉型別。</typeparam>
        /// <param name="pValue">列舉成員名稱。</param>
        /// <param name="pIgnoreCase">是否忽略大小寫。</param>
        /// <returns>回傳字串所指的列舉值。</returns>
        public static T GetEnum<T>(this string pValue, bool pIgnoreCase) where T : struct
        {
            // Throws on null, empty or unknown names; numeric text such as "1" parses even when no
            // member has that value.
            return (T)Enum.Parse(typeof(T), pValue, pIgnoreCase);
        }
    }
}
