namespace Velnonex.Ordering {
	/// <summary>
	/// What the logged-in account may trade. Without a login nothing is allowed.
	/// </summary>
	public class OrderAccountInfo {
		private bool _creditAccountEnabled;

		/// <summary>
		/// The account has a margin (信用) account.
		/// </summary>
		public bool CreditAccountEnabled {
			get { return _creditAccountEnabled; }
			set { _creditAccountEnabled = value; }
		}
	}
}
