namespace Velnonex.Ordering.FX {
	/// <summary>
	/// The order form of the FX edition; the OrderControl makes currency orders FX deals.
	/// </summary>
	public class FXTabStyleOrderForm : TabStyleOrderForm {
		public FXTabStyleOrderForm(OrderFormParameter parameter) : base(parameter) {
			Text = "発注 (FX)";
		}
	}
}
