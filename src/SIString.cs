/*
 * Parses text as a decimal and returns 0 for anything unparsable, so a bad input and a real zero
 * look alike.
 */
namespace dorredex
{
    public class SIString
    {
        /// <summary>
        /// 转换为金额，不是数字时返回0
        /// </summary>
        public static decimal TryDec(string str)
        {
            decimal d;
            return decimal.TryParse(str, out d) ? d : 0;
        }
    }
}
