/*
 * Tests of GInit.InitSystem, which Till.Start and Till.StartWith run with ini lines and arguments,
 * returning its 1 or -1. The file also checks form behaviour: the keypad, Esc, centring and the
 * bottom panel's Paint event.
 */
using System.IO;
using System.Windows.Forms;
using dorredex;
using Xunit;

namespace dorredex.Tests
{
    public class StartTests
    {
        [Fact]
        public void InitSystem_GoodIniAndArguments_FillsGParam()
        {
            // The four default arguments fill WCFIP, UserPID, MD5Key and LockNo. AppName, BranchNo
            // and FlowNo are set although no line for them is passed here.
            Assert.Equal(1, Till.Start("PosOpState=0", "AliFlowNo=A1", "PayAmt=12.50"));
            Assert.Equal("127.0.0.1", GParam.WCFIP);
            Assert.Equal(Till.Partner, GParam.UserPID);
            Assert.Equal(Till.Key, GParam.MD5Key);
            Assert.Equal("00000001", GParam.LockNo);
            Assert.Equal("收银系统", GParam.AppName);
            Assert.Equal("0001", GParam.BranchNo);
            Assert.Equal("100001", GParam.FlowNo);
            Assert.Equal("A1", GParam.AliFlowNo);
            Assert.Equal(12.50m, GParam.PayAmt);
            Assert.False(GParam.IsDemo);
        }

        /// <summary>
        /// Each row passes one bad line: a key with no value, a PosOpState other than exactly 0 or
        /// 1, a non-numeric amount, or a refund (PosOpState=0) with no AliFlowNo.
        /// </summary>
        [Theory]
        [InlineData("AppName")]
        [InlineData("PayAmt")]
        [InlineData("PosOpState=01")]
        [InlineData("PosOpState=2")]
        [InlineData("PayAmt=12.5元")]
        [InlineData("PosOpState=0")]
        public void InitSystem_BadIni_IsRejected(string line)
        {
            Assert.Equal(-1, Till.Start(line));
            Assert.StartsWith("非正常交易参数。", GParam.ErrMsg);
        }

        [Fact]
        public void InitSystem_AliFlowNoIsNeededOnlyForARefund()
        {
            // With PosOpState=1, an AliFlowNo with no value is accepted.
            Assert.Equal(1, Till.Start("PosOpState=1", "AliFlowNo"));
        }

        [Fact]
        public void InitSystem_MissingIni_IsRejected()
        {
            Till.Start();
            File.Delete(Till.IniFile);
            Assert.Equal(-1, GInit.InitSystem());
        }

        [Fact]
        public void InitSystem_FewerThanFourArguments_IsRejected()
        {
            // Three arguments, with no lock number, fail with the pay-service start-up message.
            Assert.Equal(-1, Till.StartWith(new[] { "127.0.0.1", Till.Partner, Till.Key }));
            Assert.StartsWith("初始化支付宝服务失败", GParam.ErrMsg);
        }

        [Theory]
        [InlineData("")]
        [InlineData("WWW.payhost.example")]
        public void InitSystem_EmptyOrOldServerAddress_IsReplaced(string server)
        {
            Assert.Equal(1, Till.StartWith(new[] { server, Till.Partner, Till.Key, "00000001" }));
            Assert.Equal("pay.payhost.example", GParam.WCFIP);
        }

        [Fact]
        public void Keypad_TypesIntoTheBarCodeBox_AndEnterWithAnEmptyBoxAsksForTheCode()
        {
            Till.Start();
            Till.Run(form =>
            {
                Control box = Till.Find(form, "txtBarCode");
                box.Invoke((System.Action)(() => box.Focus()));
                // Pressing 2, 8, 5 and then ← leaves 28. Two more presses of ← empty the box
                // before 确认 sends Enter.
                Till.Press(form, "2");
                Till.Press(form, "8");
                Till.Press(form, "5");
                Till.Press(form, "←");
                Assert.Equal("28", Till.Get(form, () => box.Text));
                Till.Press(form, "←");
                Till.Press(form, "←");
                Till.Press(form, "确认");
                Assert.Equal("手机条码不能为空！", Till.Message(form));
                Till.ClickExit(form);
            });
        }

        [Fact]
        public void Esc_ClosesTheForm_AndWritesPayFlag0()
        {
            Till.Start();
            Till.Run(form => Till.Esc(form));
            Assert.Equal("0", Till.Read("PayFlag"));
            Assert.Equal("", Till.Read("ReturnMemo"));
            Assert.Equal("0.00", Till.Read("ReturnMoney"));
        }

        [Fact]
        public void PayForm_OpensCentredOnAWideScreen()
        {
            Till.Start();
            int[] place = Till.OnUi(() =>
            {
                using (FrmPayBarCode form = new FrmPayBarCode(GParam.PayAmt, GParam.FlowNo))
                {
                    // With a 1920-wide area and an 801-wide form, the exact centre is 559.5. The
                    // integer division gives 559, and the form may sit at 559 or 560, hence the
                    // one-pixel range.
                    return new[] { (Screen.PrimaryScreen.WorkingArea.Width - form.Width) / 2, form.Left };
                }
            });
            Assert.InRange(place[1], place[0], place[0] + 1);
        }

        [Fact]
        public void BorderedPanel_StillRaisesItsPaintEvent()
        {
            Till.Start();
            Till.Run(form =>
            {
                Control panel = Till.Find(form, "plBottom");
                // A handler attached before a synchronous Refresh shows whether painting still
                // raises Paint. That happens only when every OnPaint override calls base.OnPaint.
                bool painted = Till.Get(form, () =>
                {
                    bool raised = false;
                    panel.Paint += (s, e) => raised = true;
                    panel.Refresh();
                    return raised;
                });
                Assert.True(painted);
                Till.ClickExit(form);
            });
        }
    }
}
