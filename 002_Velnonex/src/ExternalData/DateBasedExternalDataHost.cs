using System;
using System.Collections.Generic;

using Brarevan.Collections;

using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.ExternalData {
	/**
	 * この分類の外部データには、日付だけの主キーがあります。
	 */
	public class DateBasedExternalDataHost : ExternalDataHostBase {
		/// <summary>
		/// One record: a date and the provider's value for it.
		/// </summary>
		public class Node {
			public BDate date;
			public object value;
			public Node(BDate d, object v) {
				date = d; value = v;
			}
		}
		/// <summary>
		/// Kept in date order by Sort, as the searches and LastDataDate need.
		/// </summary>
		private List<Node> _data;
		public DateBasedExternalDataHost(IExternalDataProvider provider) : base(provider) {
			_data = new List<Node>();
		}
		public override int ElementCount {
			get { return _data.Count; }
		}
		public override BDate LastDataDate {
			get { return _data.Count == 0 ? null : _data[_data.Count - 1].date; }
		}
		public Node GetNodeAt(int index) {
			return _data[index];
		}
		public override void Initialize() {
			VelnonexRoot.Functions.RegisterExternalType(_elementType);
			VelnonexRoot.Functions.User.DefineInternalFunction("findRange" + _provider.FunctionPostfix, null, _elementType.ArrayType(), new BT[]{BT.Int, BT.Int}, new BInternalExecution(FindRangeFunction));
			_provider.InitializeProvider(this);
		}
		/// <summary>
		/// findRange(endDate, days): the records from endDate - (days - 1) to endDate, or Nil when
		/// there is none.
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
			resultArray.Extend(chartIndex0 - chartIndex1 + 1);
			for (int i = 0; i < resultArray.Count; i++) {
				ExternalDataObjectRef r = (ExternalDataObjectRef)resultArray[i];
				r.Value = _data[chartIndex1 + i].value;
			}
			return ExecResult.OK;
		}
		/// <summary>
		/// Appends without sorting.
		/// </summary>
		public void AppendElement(int date, object value) {
			_data.Add(new Node(new BDate(date), value));
		}
		public override void DeleteAll() {
			_data.Clear();
		}
		public override void DeleteAfter(int date) {
			int recent2 = BinarySearch<Node, int>.FindLowerBound(_data, date, _dateFinder);
			if (recent2 >= 0) _data.RemoveRange(recent2, _data.Count - recent2);
		}
		private static Comparison<Node> nodeComparison = delegate(Node n1, Node n2) {
			return n1.date.AsInt().CompareTo(n2.date.AsInt());
		};
		public override void Sort() {
			_data.Sort(nodeComparison);
		}
		private static BinarySearch<Node, int>.Comparator _dateFinder = delegate(Node node, int date) {
			return node.date.AsInt().CompareTo(date);
		};

		public override void WriteToXmlDocument(System.IO.TextWriter writer) {
			string elementName = _provider.ProviderId;
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
			settings.Indent = true;
			System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(writer, settings);
			xw.WriteStartDocument();
			xw.WriteStartElement("tactico-externalData");
			xw.WriteAttributeString("providerID", elementName);
			foreach (Node node in _data) {
				xw.WriteStartElement(elementName);
				xw.WriteAttributeString("date", node.date.AsInt().ToString());
				_provider.SerializeElement(xw, node.value);
				xw.WriteEndElement();
			}
			xw.WriteEndElement();
			xw.WriteEndDocument();
			xw.Close();
		}
		public override void ReadFromXmlDocument(System.IO.TextReader reader) {
			System.Xml.XmlReader xr = ExternalDataHostBase.CreateXmlReader(reader);
			xr.ReadStartElement("tactico-externalData");
			while (xr.NodeType == System.Xml.XmlNodeType.Element) {
				xr.MoveToAttribute("date");
				BDate date = new BDate(int.Parse(xr.Value));
				object value = _provider.DeserializeElement(xr);
				_data.Add(new Node(date, value));
				xr.Read();
			}
			if (xr.NodeType != System.Xml.XmlNodeType.None) xr.ReadEndElement();
			xr.Close();
		}
	}
}
