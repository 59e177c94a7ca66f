/*
 * Keeps external data points keyed by both date and stock in one list, exposes them to user
 * scripts through a findRange function, and saves or loads them as XML. The binary searches in
 * FindRangeFunction and DeleteAfter rely on the list being ordered by date, which Sort restores
 * after unordered appends or reads. The provider passed to the constructor supplies the
 * function-name suffix, the XML element name and the serialization of each value.
 */
using System;
using System.Collections.Generic;

using Brarevan.Collections;

using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.ExternalData {
	/**
	 * この分類の外部データには、日付と銘柄コードの２つの主キーがあります。
	 */
	public class DateAndStockBasedExternalDataHost : ExternalDataHostBase, IDateAndStockBasedExternalDataHost {
		/// <summary>
		/// One data point; value is opaque here and only the provider reads or writes it.
		/// </summary>
		public class Node {
			public BDate date;
			public Stock stock;
			public object value;
			public Node(BDate d, Stock s, object v) {
				date = d; stock = s; value = v;
			}
		}
		private List<Node> _data;
		public DateAndStockBasedExternalDataHost(IExternalDataProvider provider) : base(provider) {
			_data = new List<Node>();
		}
		public override int ElementCount {
			get { return _data.Count; }
		}
		/// <summary>
		/// Takes the last node as the latest date, which holds only while the list is sorted.
		/// </summary>
		public override BDate LastDataDate {
			get { return _data.Count == 0 ? null : _data[_data.Count - 1].date; }
		}
		public Node GetNodeAt(int index) {
			return _data[index];
		}
		public override void Initialize() {
			VelnonexRoot.Functions.RegisterExternalType(_elementType);
			// Registers findRange plus the provider's suffix, taking two ints and returning an
			// array of the element type.
			VelnonexRoot.Functions.User.DefineInternalFunction("findRange" + _provider.FunctionPostfix, null, _elementType.ArrayType(), new BT[]{BT.Int, BT.Int}, new BInternalExecution(FindRangeFunction));
			_provider.InitializeProvider(this);
		}
		/// <summary>
		/// args[0] is the end date as an int and args[1] the number of days; the window reaches
		/// back args[1] - 1 days, so 5 days ending on the 10th covers the 6th through the 10th. A
		/// negative search result or an inverted window yields Nil.
		/// </summary>
		private ExecResult FindRangeFunction(BV target, EvalContext extra, BV[] args, BV result) {
			int date = ((BInt)args[0]).Value;
			int chartIndex0 = BinarySearch<Node, int>.FindUpperBound(_data, date, _dateFinder);
			if (chartIndex0 < 0) { return ExecResult.Nil; }
			DateTime d = BDate.ToDateTime(date).AddDays(-(((BInt)args[1]).Value - 1));
			int chartIndex1 = BinarySearch<Node, int>.FindLowerBound(_data, BDate.DateTimeToInt(d), _dateFinder);
			if (chartIndex1 < 0 || chartIndex1 > chartIndex0) {
				return ExecResult.Nil;
			}
			BRegularArray resultArray = (BRegularArray)result;
			List<Node> beingProcessed = new List<Node>();
			for (int i = chartIndex1; i <= chartIndex0; i++) {
				Node node0 = _data[i];
				// With no current stock, every node in the window is returned; otherwise only that
				// stock's nodes are returned.
				if (extra.CurrentStock == null || extra.CurrentStock.Stock == node0.stock) {
					beingProcessed.Add(node0);
				}
			}
			// Values are copied in list order into the result array's ExternalDataObjectRef
			// elements.
			resultArray.Extend(beingProcessed.Count);
			for (int i = 0; i < resultArray.Count; i++) {
				ExternalDataObjectRef r = (ExternalDataObjectRef)resultArray[i];
				r.Value = beingProcessed[i].value;
			}
			return ExecResult.OK;
		}
		public void AppendElement(int date, Stock stock, object value) {
			_data.Add(new Node(new BDate(date), stock, value));
		}
		public override void DeleteAll() {
			_data.Clear();
		}
		public override void DeleteAfter(int date) {
			// A negative index means there is nothing to remove; otherwise the list is cut from
			// that index to the end.
			int recent2 = BinarySearch<Node, int>.FindLowerBound(_data, date, _dateFinder);
			if (recent2 >= 0) _data.RemoveRange(recent2, _data.Count - recent2);
		}
		private static Comparison<Node> nodeComparison = delegate(Node n1, Node n2) {
			int d1 = n1.date.AsInt(), d2 = n2.date.AsInt();
			return d1.CompareTo(d2);
		};
		public override void Sort() {
			_data.Sort(nodeComparison);
		}
		/// <summary>
		/// Compares a node's date with a target date as ints, which is the key every search here
		/// uses.
		/// </summary>
		private static BinarySearch<Node, int>.Comparator _dateFinder = delegate(Node node, int date) {
			return node.date.AsInt().CompareTo(date);
		};


		/// <summary>
		/// Writes a root element carrying the provider ID, then one element per node, named after
		/// the provider ID, with date and stock-code attributes; the provider writes the value
		/// inside.
		/// </summary>
		public override void WriteToXmlDocument(System.IO.TextWriter writer) {
			string elementName = _provider.ProviderId;
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = System.Text.Encoding.Default;
			System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(writer, settings);
			xw.WriteStartDocument();
			xw.WriteStartElement("tactico-externalData");
			xw.WriteAttributeString("providerID", elementName);
			foreach (Node node in _data) {

				xw.WriteStartElement(elementName);
				xw.WriteAttributeString("date", node.date.AsInt().ToString());
				xw.WriteAttributeString("stock", node.stock.Profile.Code);
				_provider.SerializeElement(xw, node.value);
				xw.WriteEndElement();
			}
			xw.WriteEndElement();
			xw.WriteEndDocument();
			xw.Close();
		}
		public override void ReadFromXmlDocument(System.IO.TextReader reader) {
			string elementName = _provider.ProviderId;
			System.Xml.XmlReader xr = ExternalDataHostBase.CreateXmlReader(reader);
			xr.ReadStartElement("tactico-externalData");
			// Reads sibling elements until something else appears. The value is deserialized
			// before the stock lookup is checked, so entries with unknown stock codes are read and
			// then dropped.
			while (xr.NodeType == System.Xml.XmlNodeType.Element) {
				xr.MoveToAttribute("date");
				BDate date = new BDate(int.Parse(xr.Value));
				xr.MoveToAttribute("stock");
				AbstractStockProfile prof = VelnonexRoot.GlobalStockCollection.FindExact(xr.Value);
				object value = _provider.DeserializeElement(xr);
				if (prof != null) {
					_data.Add(new Node(date, prof.Primary, value));
				}
				xr.Read();
			}
			// Nodes read here are appended in file order and are not sorted.
			if (xr.NodeType != System.Xml.XmlNodeType.None) xr.ReadEndElement();
			xr.Close();
		}
	} //DateAndStockBasedExternalDataHost

}
