/*
 * Defines the settings schema of a figure board, in which named items each carry a main and a sub
 * expression, along with an interval. It also defines the parameter that carries that schema into
 * session creation, the default display settings and the per-item state. Each FigureBoardItem
 * keeps its evaluators, turns each evaluated value into a double and remembers the previous main
 * value so that a change can be detected.
 */
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Design;

using Poderosa.Forms;

using Poderosa.Protocols;
using Poderosa.View;
using Poderosa.Util;
using Poderosa.Util.Text;
using Poderosa.Util.Drawing;
using Poderosa.Util.Collections;
using Poderosa.Util.Data;
using Poderosa.Document;

using Brarevan.ORT;

using Velnonex.Values;
using Velnonex.Script;
using Velnonex.Drawing;
using Velnonex.Environment;



namespace Velnonex.FigureBoard {
	//Document::Documentの親になる。
	//設定ファイル
	public class FigureBoardItemSchema : OriginReportableObject {
		public ORText name;
		public ORText expression;
		public ORText subExpression;

		private void AvoidWarning() {
			expression = default(ORText);
		}
	}

	//スキーマ
	public class FigureBoardSchema : ExtensionKitItemWithParameter {
		public ORCollectionMember<FigureBoardItemSchema> item = new ORCollectionMember<FigureBoardItemSchema>();
		public ORText interval;
	}

	//Path based Schemaであつかい
	public class FigureBoardSessionCreateParam {
		private FigureBoardSchema _schema;

		public FigureBoardSessionCreateParam(FigureBoardSchema schema) {
			_schema = schema;
		}

		public FigureBoardSchema Schema {
			get {
				return _schema;
			}
		}
	}

	public class FigureBoardSessionSettings {
		public SmartColor backColor;
		public SmartColor timeColor;

		public int itemMargin;
		public Size itemSize; //widthのみ有効

		public FigureBoardSessionSettings() {
			backColor.Set(Color.Black);
			timeColor.Set(Color.LightGray);
			itemMargin = 8;
			itemSize = new Size(150, 0);
		}
	}

	public class FigureBoardItem {
		private FigureBoardDocument _document;
		private int _index;
		private string _label;
		private IEvaluator _evaluator;
		private double _lastValue;
		private double _currentValue;

		private IEvaluator _subEvaluator;
		private double _currentSubValue;


		internal FigureBoardItem(FigureBoardDocument doc, int index, string label, IEvaluator evaluator, IEvaluator subEvaluator) {
			_document = doc;
			_index = index;
			_label = label;
			_evaluator = evaluator;
			_subEvaluator = subEvaluator;
			// NaN marks values that have not been evaluated yet.
			_lastValue = double.NaN;
			_currentValue = double.NaN;
			_currentSubValue = double.NaN;
		}

		internal IEvaluator Evaluator {
			get {
				return _evaluator;
			}
		}

		internal IEvaluator SubEvaluator {
			get {
				return _subEvaluator;
			}
		}

		/// <summary>
		/// Because NaN never equals NaN under !=, this is true before the first update and whenever
		/// either value is NaN; going from 3.0 to 3.0 gives false.
		/// </summary>
		public bool ValueChanging {
			get {
				return _lastValue != _currentValue;
			}
		}

		public double CurrentValue {
			get {
				return _currentValue;
			}
		}

		public double CurrentSubValue {
			get {
				return _currentSubValue;
			}
		}
		/// <summary>
		/// Each call moves the current main value into the last slot before converting the new one;
		/// the sub value keeps no history.
		/// </summary>
		internal void SetCurrentValue(BV value, BV sub) {
			_lastValue = _currentValue;
			_currentValue = BVToDouble(value);
			_currentSubValue= BVToDouble(sub);
		}

		/// <summary>
		/// Null, nil and any value that is neither a BDouble nor a BInt become NaN; a BInt of 7
		/// becomes 7.0.
		/// </summary>
		private static double BVToDouble(BV value) {
			if (value == null  || value.IsNil)
				return double.NaN;
			BDouble dd = value as BDouble;
			if (dd != null)
				return dd.Value;
			BInt bi = value as BInt;
			if (bi != null)
				return (double)bi.Value;
			return double.NaN;
		}

		public string Label {
			get {
				return _label;
			}
		}
	}
}
