using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Plugins;
using Poderosa.Usability;
using Velnonex.Alert;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Ordering;
using Xunit;

namespace Velnonex.Tests
{
    public class OrderingTests
    {
        // the environment a broker's data source would hand in; only the account info is read here, and it has no order data source
        private class OfflineEnvironment : IDataSourceEnvironment, IDataSourceAccountInfo
        {
            public bool TokuteiKouzaAvailable { get; set; }
            public int CurrentDate { get { return 20240105; } }
            public bool IsStockCacheFileAvailable { get { return false; } }
            public IDataSourceConnectionInfo ConnectionInfo { get { return null; } }
            public IIntraDayDataSource TickDataSource { get { return null; } }
            public IItaDataSource ItaDataSource { get { return null; } }
            public ILightIntraDayTradeSource IndexDataSource { get { return null; } }
            public IOrderDataSource OrderDataSource { get { return null; } }
            public IDataSourceAccountInfo AccountInfo { get { return this; } }
            public DialogResult ShowLoginDialog(Form parent, string inital_account, string initial_password) { return DialogResult.Cancel; }
            public void Logout() { }
            public void EnterToOfflineMode() { }
            public void DisconnectStream() { }
            public AsyncOpResult ResumeStream(ref string message) { return AsyncOpResult.Failed; }
            public void SendStreamHeartBeat() { }
            public void SendWebHeartBeat() { }
        }

        private class Host : OrderControl.IOrderControlHost
        {
            public Stock Stock;
            public Stock CurrentStockForOrder { get { return Stock; } }
            public AbstractStockProfile CurrentStockProfile { get { return Stock.Profile; } }
        }

        // the letter keys of the order form choose cash, buy and so on
        private class KeyedOrderControl : OrderControl
        {
            public KeyedOrderControl(IOrderControlHost host) : base(host) { }
            public void Press(Keys k) { ProcessDialogKey(k); }
        }

        // every message box shown meanwhile, closed as soon as it appears
        private static List<string> ShownMessages(Action action)
        {
            List<string> texts = new List<string>();
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 100;
            t.Tick += delegate {
                foreach (Form f in new ArrayList(Application.OpenForms)) {
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null) {
                        texts.Add((string)text.GetValue(f));
                        f.Close();
                    }
                }
            };
            t.Start();
            try {
                action();
            }
            finally {
                t.Stop();
                t.Dispose();
            }
            return texts;
        }

        private class Result
        {
            public bool[] Commands;
            public int OrderingToolBarButtons = -1;
            public bool[] OptionPagesCommitted;
            public bool AlertPreferenceFound;
            public List<string> RefusedMessages;
            public TradeOrderItem Refused = new TradeOrderItem(null);
            public TradeOrderItem Good;
            public List<string> GoodMessages;
            public List<string> SetupMessages;
            public List<string> PageMessages;
            public List<string> FailedListMessages;
            public bool OpenAfterAFailedList;
        }

        // the start as Program.Main makes it but with ordering and alerts left enabled; once the start has ended the
        // plug-ins' registrations are looked up and an order form is filled in, then the window is closed
        [Fact]
        public void EnabledOrderingAndAlertPluginsRegisterAndTheOrderFormChecksWhatIsEntered()
        {
            Result r = new Result();
            ProgramStart.Run("ordering", new string[] { "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard" },
                delegate(IPoderosaWorld world, Form main) { Check(world, main, r); });

            Assert.Equal(new bool[] { true, true, true, true }, r.Commands);
            Assert.Equal(3, r.OrderingToolBarButtons);
            Assert.Empty(r.PageMessages);
            Assert.Equal(new bool[] { true, true }, r.OptionPagesCommitted);
            Assert.True(r.AlertPreferenceFound);

            Assert.Empty(r.SetupMessages);
            Assert.Null(r.Refused);
            Assert.Equal(new string[] { "数量が入力されていません" }, r.RefusedMessages);

            Assert.Empty(r.GoodMessages);
            Assert.NotNull(r.Good);
            Assert.Equal("7203", r.Good.Stock.Profile.Code);
            Assert.Equal(OrderDealType.Genbutsu, r.Good.DealType);
            Assert.True(r.Good.IsBuying);
            Assert.Equal(OrderNewClose.New, r.Good.NewOrClose);
            Assert.Equal(OrderCondition.Sashine, r.Good.Condition);
            Assert.Equal(2505, r.Good.Sashine);
            Assert.Equal(300, r.Good.Volume);
            Assert.Equal(OrderLimitDate.Today, r.Good.LimitDate);
            Assert.Equal(OrderKouza.Tokutei, r.Good.Kouza);
            Assert.Equal(OrderStatus.Ordered, r.Good.OrderStatus);

            // a broker's failed answer for the order list is warned of, and the program stays open
            Assert.Equal(new string[] { "注文一覧を取得できません" }, r.FailedListMessages);
            Assert.True(r.OpenAfterAFailedList);
        }

        private static void Check(IPoderosaWorld world, Form main, Result r)
        {
            ICoreServices cs = (ICoreServices)world.GetAdapter(typeof(ICoreServices));
            r.Commands = new string[] { "openOrderForm", "openPositionListForm", "openOrderListForm", "openYoryokuForm" }
                .Select(id => cs.CommandManager.Find("jp.co.dravavan.tactico.ordering." + id) != null).ToArray();
            foreach (object bar in world.PluginManager.FindExtensionPoint("org.poderosa.core.window.toolbar").GetExtensions()) {
                if (bar is OrderingToolBar)
                    r.OrderingToolBarButtons = ((OrderingToolBar)bar).ToolBarElements.Length;
            }
            // each ordering page is filled from its preference folders and written back
            List<bool> committed = new List<bool>();
            r.PageMessages = ShownMessages(delegate {
                foreach (IOptionPanelExtension page in world.PluginManager.FindExtensionPoint("org.poderosa.optionpanel").GetExtensions()) {
                    if (!(page is OrderingOptionPanelExtension) && !(page is Velnonex.Ordering.Sec.OrderingAndPoisitionOptionPanelExtension))
                        continue;
                    Poderosa.Preferences.IPreferenceFolder[] folders = page.PreferenceFolderIDsToEdit.Select(id => cs.Preferences.FindPreferenceFolder(id)).ToArray();
                    page.InitiUI(folders);
                    committed.Add(page.ContentPanel != null && page.Commit(folders));
                    page.Dispose();
                }
            });
            r.OptionPagesCommitted = committed.ToArray();
            r.AlertPreferenceFound = AlertPlugin.Instance != null && cs.Preferences.FindPreferenceFolder("cyritia.alert") != null;

            VelnonexRoot.DataSourceHost.Initialize(new OfflineEnvironment { TokuteiKouzaAvailable = true });
            BasicStockProfile toyota = new BasicStockProfile("トヨタ自動車", "7203", StockProfileFlags.None, 100);
            Host host = new Host { Stock = toyota.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.Taisyaku) };
            NewPositionSimpleOrderItem price = new NewPositionSimpleOrderItem();
            price.price = 2500;

            using (KeyedOrderControl form = new KeyedOrderControl(host)) {
                form.OrderContentChanged += delegate { };
                CommandResult init = CommandResult.Failed;
                r.SetupMessages = ShownMessages(delegate {
                    init = form.InitContent(OrderFormParameter.ForNewPosition(toyota, price));
                    form.Press(Keys.Q);   // 現物
                    form.Press(Keys.B);   // 買
                });
                Assert.Equal(CommandResult.Succeeded, init);
                VolumeInputBox volume = form.Controls.OfType<VolumeInputBox>().First();

                volume.SetTextByInt(0);
                r.RefusedMessages = ShownMessages(delegate { r.Refused = form.CreateTradeOrderItemUI(); });

                volume.SetTextByInt(300);
                form.SetSashineExternal(2505);
                r.GoodMessages = ShownMessages(delegate { r.Good = form.CreateTradeOrderItemUI(); });
            }

            r.FailedListMessages = ShownMessages(delegate {
                VelnonexRoot.OrderDataProvider.StockOrder.SetResponse(DataResponseCode.Failed | DataResponseCode.AsyncResponse, null, "注文一覧を取得できません");
            });
            r.OpenAfterAFailedList = !main.IsDisposed && main.Visible;
        }
    }
}
