/*
 * Fills the shared GParam settings from four start-up arguments (server address, merchant ID,
 * security code, lock number) and from keys in the [DorreDex] section of DorreDex.ini in the
 * start-up folder. InitSystem checks each value in a fixed order and stops at the first failure.
 * On failure it returns -1 with GParam.ErrMsg set, and it returns 1 only when every check passes.
 * Missing or invalid INI values go through InvalidParam, which gives one fixed message listing the
 * expected keys. The class also declares native entry points in kernel32, IssPos.dll and
 * LibBarcodePay.dll.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;

namespace dorredex
{
    /// <summary>
    /// Fills GParam from the start-up arguments and the [DorreDex] section of DorreDex.ini beside the
    /// executable.
    /// </summary>
    public class  GInit
    { 
        /// <summary>
        /// These are the kernel32 profile functions behind SetLocalSysParam and GetLocalSysParam at
        /// the end of this class.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string strSection, string strKey, string strVal, string strFilePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDef, StringBuilder retVal, int intSize, string strfilePath);
        


        #region 对接Iss POS平台接口

        /// <summary>
        /// These are ANSI-marshalled exports of IssPos.dll. The caller passes a StringBuilder and
        /// its size to receive the output string.
        /// </summary>
        [DllImport("IssPos.dll", CharSet = CharSet.Ansi)]
        public static extern bool desEnStr(string source,StringBuilder sbBuffer, int size);
        [DllImport("IssPos.dll", CharSet = CharSet.Ansi)]
        public static extern bool desDeStr(string source, StringBuilder sbBuffer,int size);


        /// <summary>
        /// These are exports of LibBarcodePay.dll. Output goes into the StringBuilder, with the
        /// buffer size passed alongside it.
        /// </summary>
        [DllImport("LibBarcodePay.dll", CharSet = CharSet.Ansi)]
        public static extern bool RsaEncrypt(string lpszData, StringBuilder lpszCipherText, int dwCipherTextSize);
        
        [DllImport("LibBarcodePay.dll", CharSet = CharSet.Ansi)]
        public static extern void LibVersion(StringBuilder lpszCipherText, int dwCipherTextSize);
        #endregion


        public static long InitSystem()
        {
            // InArgs must hold at least four items. Fewer items cause an IndexOutOfRangeException,
            // and a null item causes a NullReferenceException on Trim. Both are caught at the
            // bottom, which returns -1 and puts the exception text in ErrMsg.
            try
            {
                //GParam.InArgs如下
                // args[0] serverIP
                // args[1] //商户ID
                // args[2] //安全校验码
                // args[3] //狗号

                //其余参数放在DorreDex.ini的[DorreDex]节下
                
                String strIni = Application.StartupPath + "\\DorreDex.ini";
                GParam.IniFile = strIni;
                // The INI file is checked first because GetPrivateProfileString on a missing file
                // silently returns the defaults. That would only fail later, at AppName.
                if (!File.Exists(GParam.IniFile))
                {

                    return InvalidParam();
                }

                string strVal = String.Empty;

                /////////////////////////////////////////
                //服务器IP
                GParam.WCFIP = GParam.InArgs[0].Trim();
                if (!string.IsNullOrEmpty(GParam.WCFIP))
                {
                    
                    GLog.WLog("server ip传入值:" + GParam.WCFIP);
                }

                // An empty address is replaced by a fixed default host. So is one that equals a
                // particular host name in any letter case. The log records both the passed value
                // and the final one.
                if (string.IsNullOrEmpty( GParam.WCFIP) || GParam.WCFIP.ToLower() == "www.payhost.example")
                {
                    GParam.WCFIP = "pay.payhost.example";
                    GLog.WLog("server ip修正:" + GParam.WCFIP);
                }
                GLog.WLog("server ip:" + GParam.WCFIP);
                /////////////////////////////////////////
                //商户ID与安全校验码

                    GParam.UserPID = GParam.InArgs[1].Trim();
                    // Merchant ID and security code are not checked here. Empty values are caught
                    // by the dedicated checks at the end of the try block, after all INI keys have
                    // passed.
                    GParam.MD5Key = GParam.InArgs[2].Trim();

                ////////////////////////////////////////
                //产品名称
                    strVal = GetLocalSysParam("DorreDex", "AppName", "", strIni);
               
                GParam.AppName = strVal;
                if (GParam.AppName == "")
                {
                    return InvalidParam();
                }
                /////////////////////////////////////////
                //演示标记
                strVal = GetLocalSysParam("DorreDex", "DemoFlag", "", strIni);
                if (strVal == "")
                {

                    return InvalidParam();

                }

                // Demo mode is on only when the value is exactly "1". Any other non-empty value,
                // such as "0" or "true", turns it off.
                GParam.IsDemo = (strVal == "1" ? true : false);


                /////////////////////////////////////////
                //狗号获取

                    strVal = GParam.InArgs[3].Trim();

                    // The lock number comes from the fourth start-up argument, not from the INI
                    // file, although the InvalidParam message lists it with the INI keys.
                    GParam.LockNo = strVal;


                if (GParam.LockNo == "" )
                {

                    return InvalidParam();

                }
                /////////////////////////////////////////
                //获取机构名称
                strVal = GetLocalSysParam("DorreDex", "CusName", "", strIni);
                GParam.Cus_Name = strVal;
                if (GParam.Cus_Name == "")
                {
                    return InvalidParam();
                }
                
                /////////////////////////////////////////
                //获取门店码
                strVal = GetLocalSysParam("DorreDex", "BranchNo", "", strIni);
                GParam.BranchNo = strVal;
                if (GParam.BranchNo == "")
                {
                    return InvalidParam();
                }
            
                /////////////////////////
                //获取操作类型
                strVal = GetLocalSysParam("DorreDex", "PosOpState", "", strIni);
                GParam.PosOpStateStr = strVal;
                // PosOpState must be exactly "1" or "0". A value such as "2" or "01" is rejected.
                // Later checks read this string, so it has to be stored before AliFlowNo is
                // checked.
                if (GParam.PosOpStateStr != "1"
                    && GParam.PosOpStateStr != "0")
                {
                    return InvalidParam();
                }
                /////////////////////
                //小票号
                strVal = GetLocalSysParam("DorreDex", "FlowNo", "", strIni);
                GParam.FlowNo = strVal;
                if (GParam.FlowNo == "" )
                {
                    return InvalidParam();
                }

                /////////////////////
                //支付宝小票号
                strVal = GetLocalSysParam("DorreDex", "AliFlowNo", "", strIni);
                GParam.AliFlowNo = strVal;
                // AliFlowNo is required only when PosOpState is "0". With "1", an empty value is
                // accepted and stored as empty.
                if (GParam.AliFlowNo == "" && GParam.PosOpStateStr == "0")
                {
                    return InvalidParam();
                }

                ///////////////////////
                //获取交易金额
                strVal = GetLocalSysParam("DorreDex", "PayAmt", "", strIni);
                if (strVal == "")
                {
                    return InvalidParam();
                }
                // Convert.ToDecimal parses with the current culture. A malformed amount such as
                // "12a" is reported through InvalidParam here, not through the generic outer
                // catch.
                try { GParam.PayAmt = Convert.ToDecimal(strVal); }
                catch (Exception ) { return InvalidParam(); }




               
                 // These checks each set a specific message instead of the generic InvalidParam
                 // text. Because they run last, any INI error is reported before a missing
                 // merchant ID or key.
                 if (String.IsNullOrEmpty(GParam.WCFIP))
                {
                    GParam.ErrMsg = "服务地址未设置，支付宝服务交易失败！";
                    return -1;
                }
                if (String.IsNullOrEmpty(GParam.UserPID))
                {
                    GParam.ErrMsg = "商户ID未设置，支付宝服务交易失败！";
                    return -1;
                }
                if (String.IsNullOrEmpty(GParam.MD5Key))
                {
                    GParam.ErrMsg = "商户支付宝账号交易安全校验码未设置，支付宝服务交易失败！";
                    return -1;
                }
            }
            catch (Exception ex)
            {

                GParam.ErrMsg = "初始化支付宝服务失败，详细信息如下:\r\n\r\n" + ex.Message;

                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Always returns -1, so each caller can return it directly. The text is the same for every
        /// failing key, so it does not say which one was wrong.
        /// </summary>
        private static long InvalidParam()
        {
            GParam.ErrMsg = "非正常交易参数。"
            + "\r\n\r\n" 
            + "DorreDex.ini\r\n"
            + "AppName产品名称\r\n"
            + "是否演示DemoFlag\r\n"
            + "狗号LockNo\r\n"
            + "公司名称CusName\r\n"
            + "门店编码BranchNo\r\n"
            + "交易小票号FlowNo\r\n"
            + "PayAmt交易金额\r\n"
            + "PosOpState交易类型\r\n";

            return -1;
        }
        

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
            // Returns the native result; zero means the write failed.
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
            // The character count is ignored. Values over 254 characters are cut short, and def is
            // returned when the key is missing.
            GetPrivateProfileString(section, key, def, temp, 255, filePath);
            return temp.ToString();
        }
        
        
    }
}
