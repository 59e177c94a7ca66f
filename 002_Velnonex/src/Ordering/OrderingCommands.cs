/*
 * Creates and registers four dialog-opening commands in the command manager's Dialogs category,
 * and implements their handlers. The commands can run only while the data source is connected or
 * the offline-order debug option is on. Each public handler repeats that check through
 * CheckDataSource, because callers can invoke it directly. The position list, order list and
 * power-info windows are each stored in a field and reused until disposed, with ReshowForm
 * bringing an existing one back. Order forms and trade notifications are created fresh on every
 * call. The FX edition flag picks between the FX and Sec form types.
 */
using System.Windows.Forms;
using Poderosa.Forms;
using Poderosa.Commands;
using Velnonex.Forms;
using Velnonex.Environment;
using Poderosa;
using Velnonex.Ordering.Sec;

namespace Velnonex.Ordering {
	public class OrderingCommands {
		private IGeneralCommand _openOrderForm;
		private IGeneralCommand _openPositionListForm;
		private IGeneralCommand _openOrderListForm;
		private IGeneralCommand _openYoryokuForm;
		private Form _positionListForm;
        private Form _orderListForm;
        private PowerInfoDialog _powerInfoDialog;

		public OrderingCommands(ICommandManager cm) {
			ICommandCategory cc = cm.CommandCategories.Dialogs;
			// The can-execute predicate is created once and shared by all four commands, so they
			// enable and disable together as the connection state changes.
			CanExecuteDelegate EXISTS_DATASOURCE_CONNECTED_CONDITION = delegate(ICommandTarget target) {
				if (BDebugOpts.UITEST_ALLOW_ORDER_IN_OFFLINE)
					return true;
				return VelnonexRoot.DataSourceHost.IsConnected;
			};

			//ダイアログ群
			_openOrderForm = new GeneralCommandImpl("jp.co.dravavan.tactico.ordering.openOrderForm", "発注", cc, new ExecuteDelegate(OpenOrderFormCommand), EXISTS_DATASOURCE_CONNECTED_CONDITION).SetDefaultShortcutKey(Keys.Control | Keys.O);
			cm.Register(_openOrderForm);
			_openPositionListForm = new GeneralCommandImpl("jp.co.dravavan.tactico.ordering.openPositionListForm", "ポジション照会", cc, new ExecuteDelegate(OpenPositionListFormCommand), EXISTS_DATASOURCE_CONNECTED_CONDITION).SetDefaultShortcutKey(Keys.Control | Keys.P);
			cm.Register(_openPositionListForm);
			_openOrderListForm = new GeneralCommandImpl("jp.co.dravavan.tactico.ordering.openOrderListForm", "注文照会", cc, new ExecuteDelegate(OpenOrderListFormCommand), EXISTS_DATASOURCE_CONNECTED_CONDITION).SetDefaultShortcutKey(Keys.Control | Keys.R);
			cm.Register(_openOrderListForm);
			// Unlike the other three, this command is registered with no default shortcut key.
			_openYoryokuForm = new GeneralCommandImpl("jp.co.dravavan.tactico.ordering.openYoryokuForm", "余力情報", cc, new ExecuteDelegate(OpenYoryokuFormCommand), EXISTS_DATASOURCE_CONNECTED_CONDITION);
			cm.Register(_openYoryokuForm);
		}

	#region プロパティ
		public IGeneralCommand OpenOrderForm {
			get {
				return _openOrderForm;
			}
		}
		public IGeneralCommand OpenPositionListForm {
			get {
				return _openPositionListForm;
			}
		}
		public IGeneralCommand OpenOrderListForm {
			get {
				return _openOrderListForm;
			}
		}
		public IGeneralCommand OpenYoryokuForm {
			get {
				return _openYoryokuForm;
			}
		}

		/// <summary>
		/// Null until the position list is first opened. Afterwards it may return a form the user
		/// has already closed, so check IsDisposed before using it.
		/// </summary>
		public Form PositionListForm {
			get {
				return _positionListForm;
			}
		}

        public Form OrderListForm {
            get {
                return _orderListForm;
            }
        }
	#endregion

		//コマンド群
		private CommandResult OpenOrderFormCommand(ICommandTarget target) {
			// Passing null lets the overload fall back to its new-position parameter.
			return OpenOrderFormCommand(target, null);
		}
		/// <summary>
		/// Applies the same test as the commands' can-execute predicate, for code paths that call
		/// the handlers directly.
		/// </summary>
		private CommandResult CheckDataSource() {
			if (BDebugOpts.UITEST_ALLOW_ORDER_IN_OFFLINE || VelnonexRoot.DataSourceHost.IsConnected)
				return CommandResult.Succeeded;
			else
				return CommandResult.Failed;
		}
		/// <summary>
		/// Public so other code can open a prefilled order form. Every call creates a new form, so
		/// several order forms can be open at once.
		/// </summary>
		public CommandResult OpenOrderFormCommand(ICommandTarget target, OrderFormParameter parameter) {
			Form mainForm = VelnonexCommandUtil.AsPoderosaForm(target).AsForm();
			
			CommandResult cr = CheckDataSource();
			if (cr != CommandResult.Succeeded)
				return cr;

			if (parameter == null)
				parameter = OrderFormParameter.ForNewPosition();

			Form form;
			if (VelnonexVersionInfo.IsFXEdition) {
				form = new FX.FXTabStyleOrderForm(parameter);
			}
			else {
				form = new TabStyleOrderForm(parameter);
			}
			FormUtil.AdjustStyleForModelessFixedDialog(form, mainForm);
			FormUtil.SetLocationToCenter(form, mainForm);
			// Owned keeps the form tied to the main window. StandAlone detaches it and gives it
			// its own taskbar entry. Any other value leaves the ownership set by
			// AdjustStyleForModelessFixedDialog.
			switch (VelnonexRoot.FixedPreferences.Ordering.OrderFormStyle) {
				case OrderFormStyle.Owned:
					form.Owner = mainForm;
					break;
				case OrderFormStyle.StandAlone:
					form.Owner = null;
					form.ShowInTaskbar = true;
					break;
			}
			form.Show();
			
			return CommandResult.Succeeded;
		}
		public CommandResult OpenPositionListFormCommand(ICommandTarget target) {
			Form mainForm = ((IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm))).AsForm();
			
			CommandResult cr = CheckDataSource();
			if (cr != CommandResult.Succeeded)
				return cr;

			//フォームが無いか廃棄されていたら新たに作る
			if (_positionListForm == null || _positionListForm.IsDisposed) {
				if (VelnonexVersionInfo.IsFXEdition) {
					_positionListForm = new FX.PositionListForm();
				}
				else {
					_positionListForm = new Sec.PositionListForm();
				}
				FormUtil.SetLocationToCenter(_positionListForm, mainForm);
				// The owner is set before Show so the list window opens already tied to the main
				// window.
				_positionListForm.Owner = mainForm;
				_positionListForm.Show();
			}
			//あったら再表示
			else {
				ReshowForm(_positionListForm, mainForm);
			}
			
			return CommandResult.Succeeded;
		}
		
		public CommandResult OpenOrderListFormCommand(ICommandTarget target) {
			Form mainForm = ((IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm))).AsForm();
			
			CommandResult cr = CheckDataSource();
			if (cr != CommandResult.Succeeded)
				return cr;

			//フォームが無いか廃棄されていたら新たに作る
			if (_orderListForm == null || _orderListForm.IsDisposed) {
				if (VelnonexVersionInfo.IsFXEdition) {
					_orderListForm = new FX.OrderListForm();
				}
				else {
					_orderListForm = new Sec.OrderListForm();
				}
				FormUtil.SetLocationToCenter(_orderListForm, mainForm);
				_orderListForm.Owner = mainForm;
				_orderListForm.Show();
			}
			//あったら再表示
			else {
				ReshowForm(_orderListForm, mainForm);
			}
			
			return CommandResult.Succeeded;
		}
		
		/// <summary>
		/// 最小化していたらNormalにしてから前面に表示する
		/// </summary>
		private void ReshowForm(Form form, Form owner) {
			// The owner is reassigned because the target, and so the main form, may differ from
			// the one used when the form was created.
			form.Owner = owner;
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
			form.Show();
			form.Activate();
		}


		public CommandResult OpenYoryokuFormCommand(ICommandTarget target) {
			Form mainForm = ((IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm))).AsForm();
			
			CommandResult cr = CheckDataSource();
			if (cr != CommandResult.Succeeded)
				return cr;

			//ログイン状態ではなくてログアウト状態
			if (!VelnonexRoot.DataSourceHost.IsConnected) {
				BUtil.ShowWarningMessageBox("ログイン状態ではないため情報の取得ができません。");
				return CommandResult.Succeeded;
			}

			//フォームが無いか廃棄されていたら新たに作る
			if (_powerInfoDialog == null || _powerInfoDialog.IsDisposed) {
				// The owner form goes into the constructor here, unlike the list forms, which get
				// Owner assigned after construction.
				_powerInfoDialog = new PowerInfoDialog(mainForm);
				_powerInfoDialog.Show();
			}
			//あったら再表示
			else {
				ReshowForm(_powerInfoDialog, mainForm);
			}
			
			return CommandResult.Succeeded;
		}


		/// <summary>
		/// Each call opens a new notification dialog that is not stored, so repeated trades show
		/// separate dialogs.
		/// </summary>
		public CommandResult OpenTradeNotification(ICommandTarget target, TradeOrderItem item, TradeOrderItem.Element elem) {
			Form mainForm = ((IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm))).AsForm();
			TradeNotificationDialog dialog = new TradeNotificationDialog(item, elem);
			dialog.Show();

			return CommandResult.Succeeded;
		}
	}
}
