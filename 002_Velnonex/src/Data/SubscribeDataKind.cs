namespace Velnonex.Data {
    /// <summary>
    /// 購読するデータの種類です。プロバイダが通知する種類（Daily, Hourly, Monthly...）と、
    /// ドキュメントが要求する種類（DailyChart...）は同じ値です。
    /// </summary>
    public enum SubscribeDataKind {
        Daily,
        Hourly,
        Monthly,
        IntraDay,
        Tick_VolOnly,
        Ita,
        SnapShot,

        DailyChart = Daily,
        DailyQuote = Daily,
        HourlyChart = Hourly,
        HourlyQuote = Hourly,
        MonthlyChart = Monthly
    }
}
