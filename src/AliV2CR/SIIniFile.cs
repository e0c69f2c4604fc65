/*
 * Wraps the kernel32 private-profile functions so a caller can write one key to, or read one key
 * from, a named section of an INI file given by path.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace AliV2CR
{
    public class SIIniFile
    {//读取程序ini

        [DllImport("kernel32")]

        private static extern int WritePrivateProfileString(string strSection, string strKey, string strVal, string strFilePath);

        [DllImport("kernel32")]

        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDef, StringBuilder retVal, int intSize, string strfilePath);

        /// <summary>
        /// 向Ini写值
        /// </summary>

        /// <param name="section"></param>

        /// <param name="key"></param>

        /// <param name="value"></param>

        /// <param name="filePath"></param>

        /// <returns></returns>

        public static long SetLocalSysParam(string section, string key, string value, string filePath)
        {

            // The native result is widened to long; WritePrivateProfileString returns zero when
            // the write fails and non-zero when it succeeds.
            return WritePrivateProfileString(section, key, value, filePath);

        }


        /// <summary>

        /// 从Ini读值

        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetLocalSysParam(string section, string key, string def, string filePath)
        {

            //获取参数

            StringBuilder temp = new StringBuilder(255);

            // The returned character count is ignored. A missing key yields def instead. A buffer
            // of 255 leaves room for at most 254 characters plus the terminator, so longer values
            // come back cut short.
            GetPrivateProfileString(section, key, def, temp, 255, filePath);

            return temp.ToString();

        }
    }
}
