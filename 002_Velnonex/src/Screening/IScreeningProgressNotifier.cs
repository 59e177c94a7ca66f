namespace Velnonex.Screening {
	/// <summary>
	/// スクリーニング・自動売買検証・データベース構成の進行状況の通知先。実行スレッドから呼ばれる。
	/// </summary>
	public interface IScreeningProgressNotifier {
		void InitProgress(string comment, int limit_count);
		void OnProgress(int count);
		void OnComplete();
		void OnFail(string message);
		void OnAbort();
	}
}
