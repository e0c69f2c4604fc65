namespace dorredex
{
    /// <summary>
    /// 交易类型
    /// </summary>
    public enum MyTradeType
    {
        /// <summary>
        /// The explicit numbers fix each member's value, so reordering members does not change
        /// them.
        /// </summary>
        pay = 0,
        refund = 1,
        payquery=2,
        precreate = 3,
    }
    public enum alipayv2_trade_state {
        /// <summary>
        /// 成功
        /// </summary>
        TRADE_SUCCESS = 0,
        /// <summary>
        /// 支付中
        /// </summary>
        WAIT_BUYER_PAY = 1,
        /// <summary>
        /// 交易关闭
        /// </summary>
        TRADE_CLOSED = 2,
        /// <summary>
        /// 交易完成
        /// </summary>
        TRADE_FINISHED=3
    }
}
