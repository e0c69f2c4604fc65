/*
 * Sale tests: a scan paid within the limit, failures that keep the form open with their reason,
 * and HttpReq reading a long reply.
 */
using System.Text.RegularExpressions;
using dorredex;
using Xunit;

namespace dorredex.Tests
{
    public class SaleTests
    {
        [Fact]
        public void Sale_PaidWithinTheLimit_WritesPayFlag1AndTheOrderNumber()
        {
            Till.Start("PayAmt=12.50");
            string log = Till.Run(form => Till.Scan(form, Till.PayCode));
            Assert.Equal("1", Till.Read("PayFlag"));
            Assert.Equal("12.50", Till.Read("ReturnMoney"));
            string memo = Till.Read("ReturnMemo");
            // The memo is also the out_trade_no sent in the request, which is found in the run's
            // log.
            Assert.Matches("^000000010001100001[0-9]{5}$", memo);
            Assert.Contains("\"out_trade_no\":\"" + memo + "\"", log);
        }

        [Theory]
        [InlineData("127.0.0.1", Till.Key, "12345", "支付失败，失败原因:付款码无效：12345")]
        [InlineData("127.0.0.1", "wrongkey", Till.PayCode, "支付失败，失败原因:商户ID或安全校验码错误")]
        [InlineData("127.0.0.2", Till.Key, Till.PayCode, "支付失败：无法连接服务器，请检查网络连接！")]
        public void Sale_Failure_ShowsTheReasonAndKeepsTheFormOpen(string server, string key, string code, string message)
        {
            Till.StartWith(new[] { server, Till.Partner, key, "00000001" });
            Till.Run(form =>
            {
                Till.Scan(form, code);
                Assert.Equal(message, Till.Message(form));
                Till.ClickExit(form);
            });
            Assert.Equal("0", Till.Read("PayFlag"));
        }

        [Fact]
        public void HttpReq_ReplyLongerThanItsBuffers_ComesBackWhole()
        {
            // 3000 copies of 支, at 3 bytes each in UTF-8, make 9000 bytes plus the JSON around
            // them, so a reader that stops at one buffer would return the reply cut short.
            string reply = "{\"error\":\"" + new string('支', 3000) + "\"}";
            using (Till.Fake("http://127.0.0.3:18911/", path => reply))
            {
                Assert.Equal(reply, MU.HttpReq("http://127.0.0.3:18911/PayServer/PayQuery1", "{}"));
            }
        }
    }
}
