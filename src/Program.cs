/*
 * Entry point. It stores the command-line arguments in GParam and runs GInit.InitSystem. On -1 it
 * shows GParam.ErrMsg and exits; otherwise it runs the barcode pay form for GParam's amount and
 * flow number.
 */
using System;
using System.Windows.Forms;

namespace dorredex
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。参数：服务器地址 商户ID 安全校验码 狗号
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            GParam.InArgs = args;
            if (GInit.InitSystem() == -1)
            {
                MU.ShowOK_top(GParam.ErrMsg);
                return;
            }
            Application.Run(new FrmPayBarCode(GParam.PayAmt, GParam.FlowNo));
        }
    }
}
