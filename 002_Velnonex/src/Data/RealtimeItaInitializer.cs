namespace Velnonex.Data {
    /// <summary>
    /// 最初のEndItaUpdateで完了します。気配は書き込み用の板に直接入るので、ここで移すものはありません。
    /// </summary>
    public class RealtimeItaInitializer : StockPrimaryDataInitializer {
        private bool _completed;

        public RealtimeItaInitializer(RealtimeIta ita) : base(ita) {
        }

        public override bool IsCompleted { get { return _completed; } }

        public override void CompleteInitialization() {
            _completed = true;
        }
    }
}
