// Stand-in for the pay server that the program posts to on port 18911. It listens on
// 127.0.0.1:18911, serves /PayServer/CreatAndPay1, PayQuery1, Refund1 and Cancel1, and keeps its
// trades in memory while it runs. partner, md5key, flow_no and amount travel only inside
// request_data, encrypted by LibBarcodePay's RsaEncrypt with the public half of pay_private.pem.
// /Buyer/Pay and /Buyer/Close?bar_code=... stand for the buyer's phone confirming or closing
// the waiting trade of that payment code.
// Start: dotnet PayServer.dll <merchant ID> <merchant key> <password-free limit>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PayServer
{
    class Trade
    {
        public string out_trade_no { get; set; }
        public string trade_no { get; set; }
        public string bar_code { get; set; }
        public decimal total_amount { get; set; }
        public decimal refund_amount { get; set; }
        public string trade_status { get; set; }
    }

    class Program
    {
        static string _partner;
        static string _md5key;
        static decimal _freeLimit;
        static RSA _rsa = RSA.Create();
        static Dictionary<string, Trade> _trades = new Dictionary<string, Trade>();
        static int _tradeSeq = 0;
        static JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: PayServer <merchant ID> <merchant key> <password-free limit>");
                Environment.Exit(2);
            }
            _partner = args[0];
            _md5key = args[1];
            _freeLimit = decimal.Parse(args[2], CultureInfo.InvariantCulture);
            _rsa.ImportFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pay_private.pem")));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18911/");
            listener.Start();
            Console.WriteLine("pay server stand-in listening on 127.0.0.1:18911");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    Dictionary<string, object> reply;
                    lock (_trades)
                    {
                        reply = Handle(ctx.Request.Url.AbsolutePath, ctx.Request.QueryString["bar_code"], body);
                    }
                    string json = JsonSerializer.Serialize(reply, _json);
                    Console.WriteLine(ctx.Request.Url.PathAndQuery + " => " + json);
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    ctx.Response.ContentType = "application/json;charset=utf-8";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ctx.Request.Url.PathAndQuery + " failed: " + ex.Message);
                }
            }
        }

        static Dictionary<string, object> Handle(string path, string barCode, string body)
        {
            if (path == "/Buyer/Pay" || path == "/Buyer/Close")
            {
                Trade waiting = _trades.Values.FirstOrDefault(t => t.bar_code == barCode && t.trade_status == "WAIT_BUYER_PAY");
                if (waiting == null)
                    return Fail("没有等待付款的交易");
                waiting.trade_status = path == "/Buyer/Pay" ? "TRADE_SUCCESS" : "TRADE_CLOSED";
                return Result("SUCCESS", waiting);
            }

            JsonElement req;
            string[] data;
            try
            {
                req = JsonDocument.Parse(body).RootElement;
                byte[] cipher = Convert.FromBase64String(Field(req, "request_data"));
                data = Encoding.UTF8.GetString(_rsa.Decrypt(cipher, RSAEncryptionPadding.Pkcs1)).Split('\n');
            }
            catch (Exception ex)
            {
                return Fail("请求数据无法解密：" + ex.Message);
            }
            if (data.Length != 4 || data[0] != _partner || data[1] != _md5key)
                return Fail("商户ID或安全校验码错误");
            string flowNo = data[2];
            decimal amount = decimal.Parse(data[3], CultureInfo.InvariantCulture);
            Trade trade;
            _trades.TryGetValue(flowNo, out trade);

            switch (path)
            {
                case "/PayServer/CreatAndPay1":
                    string code = Field(req, "bar_code");
                    if (!Regex.IsMatch(code, "^(2[5-9]|30)[0-9]{14,22}$"))
                        return Result("ORDER_FAIL", null, "付款码无效：" + code);
                    if (trade != null)
                        return Result("ORDER_FAIL", trade, "商户订单号重复：" + flowNo);
                    trade = new Trade
                    {
                        out_trade_no = flowNo,
                        trade_no = DateTime.Now.ToString("yyyyMMdd") + (++_tradeSeq).ToString("D8"),
                        bar_code = code,
                        total_amount = amount,
                        trade_status = amount <= _freeLimit ? "TRADE_SUCCESS" : "WAIT_BUYER_PAY"
                    };
                    _trades[flowNo] = trade;
                    return Result(trade.trade_status == "TRADE_SUCCESS" ? "ORDER_SUCCESS_PAY_SUCCESS" : "ORDER_SUCCESS_PAY_INPROCESS", trade);
                case "/PayServer/PayQuery1":
                    if (trade == null)
                        return Result("TRADE_NOT_EXIST", null, "交易不存在：" + flowNo);
                    return Result("SUCCESS", trade);
                case "/PayServer/Refund1":
                    if (trade == null)
                        return Result("TRADE_NOT_EXIST", null, "交易不存在：" + flowNo);
                    if (trade.trade_status != "TRADE_SUCCESS")
                        return Result("TRADE_STATUS_ERROR", trade, "交易状态不能退款：" + trade.trade_status);
                    if (amount <= 0 || amount > trade.total_amount - trade.refund_amount)
                        return Result("REFUND_AMT_ERROR", trade, "退款金额超过可退金额：" + (trade.total_amount - trade.refund_amount));
                    trade.refund_amount += amount;
                    return Result("SUCCESS", trade);
                case "/PayServer/Cancel1":
                    if (trade == null)
                        return Result("TRADE_NOT_EXIST", null, "交易不存在：" + flowNo);
                    if (trade.trade_status == "TRADE_SUCCESS")
                        trade.refund_amount = trade.total_amount;
                    trade.trade_status = "TRADE_CLOSED";
                    Dictionary<string, object> cancel = Result("SUCCESS", trade);
                    cancel["retry_flag"] = "N";
                    return cancel;
                default:
                    return Fail("未知的服务：" + path);
            }
        }

        static string Field(JsonElement req, string name)
        {
            JsonElement value;
            return req.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : "";
        }

        static Dictionary<string, object> Fail(string error)
        {
            return new Dictionary<string, object> { { "is_success", "F" }, { "error", error } };
        }

        static Dictionary<string, object> Result(string resultCode, Trade trade, string reason = null)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { "is_success", "T" }, { "result_code", resultCode } };
            if (reason != null)
                reply["detail_error_des"] = reason;
            if (trade != null)
            {
                reply["trade_no"] = trade.trade_no;
                reply["out_trade_no"] = trade.out_trade_no;
                reply["trade_status"] = trade.trade_status;
                reply["total_amount"] = trade.total_amount;
                reply["refund_amount"] = trade.refund_amount;
            }
            return reply;
        }
    }
}
