/*
 * Shared helpers. HttpReq posts a JSON string encoded as UTF-8 and returns the whole response body
 * decoded as UTF-8. The Show methods open modal message boxes that stay above other windows. GED
 * turns an exception and its direct inner exception into readable text for logs or messages.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace dorredex
{
     public class MU
    {
        public  static string HttpReq(string url, string postStr)
         {
             
             byte[] bs = Encoding.UTF8.GetBytes(postStr);
             HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

             // GParam.httpTimeOut is in seconds. For example, 30 gives 30000 ms both for getting
             // the response and for each stream read or write.
             request.Timeout = GParam.httpTimeOut * 1000;
             request.ReadWriteTimeout = GParam.httpTimeOut * 1000;
             
             request.Method = "POST";
             request.ContentType = "application/json;charset=utf-8";
             request.ContentLength = bs.Length;
             using (Stream reqStream = request.GetRequestStream())
             {
                 reqStream.Write(bs, 0, bs.Length);
             }

             // GetResponse throws a WebException on timeout, on a connection failure or on a
             // non-success HTTP status. Nothing here catches it, so the caller has to handle it.
             HttpWebResponse response = request.GetResponse() as HttpWebResponse;
             byte[] reply = new byte[800];

             using (Stream rspStream = response.GetResponseStream())
             {
                 int bufferSize = 1024;
                 int cnt = 0;
                 using (MemoryStream ms = new MemoryStream())
                 {
                     byte[] btBuffer = new byte[bufferSize];
                     // Copies the stream in 1 KB chunks until Read returns 0. The final pass
                     // writes zero bytes. The 800-byte array is replaced by ms.ToArray(), so it
                     // sets no limit on the reply length.
                     do
                     {
                         cnt = rspStream.Read(btBuffer, 0, bufferSize);
                         ms.Write(btBuffer, 0, cnt);

                     } while (cnt > 0);
                     reply = ms.ToArray();
                 }
             }
             string repText = Encoding.UTF8.GetString(reply);
             return repText;

         }

        //弹出框置顶的初始化参数
        public static DialogResult ShowYNtop(String msg)
        {
            DialogResult dialogResult;
            // ServiceNotification shows the box on the active desktop even without an owner
            // window, keeping it on top. The first button is the default, so Enter picks Yes.
            dialogResult = MessageBox.Show(msg, "确定", MessageBoxButtons.YesNo, MessageBoxIcon.Question,MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            return dialogResult;
        }


        public static DialogResult ShowOKCancel_top(String msg)
        {
            DialogResult dialogResult;
            // It has the same title, icon and top-most option as ShowYNtop; Enter picks OK.
            dialogResult = MessageBox.Show(msg, "确定", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            return dialogResult;
        }


        public static DialogResult ShowYesNoCancel_top(String msg)
        {
            DialogResult dialogResult;
            // Enter picks Yes; Cancel or closing the box returns DialogResult.Cancel.
            dialogResult = MessageBox.Show(msg, "确定", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            return dialogResult;
        }

        public static DialogResult ShowOK_top(String msg)
        {
            DialogResult dialogResult;
            dialogResult = MessageBox.Show(msg, "确定", MessageBoxButtons.OK, MessageBoxIcon.Question,MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            return dialogResult;
        }



        //格式化异常信息
        static public string GED(Exception ex)
        {
            string errmsg = string.Empty;
            // A null exception gives an empty string rather than an error.
            if (ex == null)
            {
                return errmsg;
            }

            try
            {
                errmsg = string.Format("异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n",
                    ex.GetType().Name, ex.Message, ex.StackTrace);

                // Only one level of inner exception is included; deeper nested exceptions are left
                // out. If formatting throws, the empty catch returns whatever text was built so
                // far.
                if (ex.InnerException != null)
                {
                    errmsg += string.Format("InnerException异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n",
                        ex.InnerException.GetType().Name, ex.InnerException.Message, ex.InnerException.StackTrace);

                }
            }
            catch
            {
            }

            return errmsg;
        }

     }
}
