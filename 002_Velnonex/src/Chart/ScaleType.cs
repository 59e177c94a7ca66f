namespace Velnonex.Chart {
    /// <summary>
    /// 目盛りの変更単位を表示するEnumです
    /// </summary>
    public enum ScaleType {
        /// <summary>
        /// 目盛りの表示単位を1円にします。
        /// </summary>
        _1,

        /// <summary>
        /// 目盛りの表示単位を25銭にします。
        /// </summary>
        _25,

        /// <summary>
        /// 目盛りの表示単位を5銭にします。
        /// </summary>
        _5
    }
}
