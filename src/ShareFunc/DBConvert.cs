namespace ShareFunc
{
    public static class DBConvert
    {
        /// <summary>
        /// 將資料值轉為 short。
        /// </summary>
        /// <param name="pValue">資料值。</param>
        /// <param name="pDefault">資料值為 null 或非數值時的預設值。</param>
        /// <returns>回傳轉換後的值。</returns>
        public static short ToShort(object pValue, short pDefault)
        {
            short result;
            // Null, non-numeric text and values outside -32768..32767 all return pDefault; for
            // example "70000" gives pDefault.
            return pValue != null && short.TryParse(pValue.ToString(), out result) ? result : pDefault;
        }

        /// <summary>
        /// 將例外訊息轉為顯示給使用者的錯誤訊息。
        /// </summary>
        /// <param name="pMsg">例外訊息。</param>
        /// <returns>回傳錯誤訊息。</returns>
        public static string ToErrorMsg(string pMsg)
        {
            return pMsg;
        }
    }
}
