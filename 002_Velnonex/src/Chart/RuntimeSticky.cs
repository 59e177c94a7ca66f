/*
 * Models chart labels, called stickies, that are attached to data points. Each RuntimeSticky is
 * driven either by script (a condition evaluator plus a label builder) or by custom code. For a
 * given data index, CreateLeavesIfMeetCondition decides whether the sticky applies and adds one
 * RuntimeStickyLeaf per content item to the leaf list, each carrying the sticky's vertical
 * alignment. Leaves hold a title, a body provider and layout bounds. MeasureSize sizes a leaf from
 * its text, and IconBound places the icon inside the leaf's bound.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Velnonex.Values;

namespace Velnonex.Chart {
	/// <summary>
	/// Holds the stickies of one chart in add order.
	/// </summary>
	public class RuntimeStickySet : IEnumerable<RuntimeSticky> {
		private List<RuntimeSticky> _stickies;
		public RuntimeStickySet() {
            _stickies = new List<RuntimeSticky>();
		}

		IEnumerator<RuntimeSticky> IEnumerable<RuntimeSticky>.GetEnumerator() {
			return _stickies.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return _stickies.GetEnumerator();
		}

        public int Count {
			get {return _stickies.Count;}
        }

        public void AddRuntimeSticky(RuntimeSticky rs) {
            _stickies.Add(rs);
        }
		public void Dispose() {
			foreach(RuntimeSticky s in _stickies) s.Dispose();
		}

		/// <summary>
		/// Dropping the cached configuration makes the next CreateLeavesIfMeetCondition deserialize
		/// it again from the document's news appearance.
		/// </summary>
		public void ClearCustomCodeConfig() {
			foreach(RuntimeSticky s in _stickies)
				if(s.CustomCode !=null)
					s.CostomCodeStickyConfiguration = null;
		}

		/// <summary>
		/// Returns the first custom-code sticky in add order, or null when there is none.
		/// </summary>
		public RuntimeSticky FindFirstCustomCodeSticky() {
			foreach(RuntimeSticky s in _stickies)
				if(s.CustomCode !=null)
					return s;
			return null;
		}
	}

	/// <summary>
	/// ラベルのブロックを表すクラス。
	/// このクラスはラベルのブロック全体のスタイルと表示条件を表し、実際のチャート描画にはRuntimeStickyLeafが使われる
	/// </summary>
	public class RuntimeSticky {
		/// <summary>
		/// The icon is 16 by 16 pixels with a 1-pixel margin; leaf measurement and IconBound both
		/// use these sizes.
		/// </summary>
		public const int ICON_WIDTH = 16, ICON_HEIGHT = 16, ICON_MARGIN = 1;

		private ICustomCodeSticky _customCode;
		
		private StandAloneEvaluator _condition;
		private StringBuilderWithEvaluator _labelBuilder;

		private string _title;
		private bool _visible;
		private int _margin,_maxWidth;
		private StickyLeafVAlignment _vAlignment;
		private StickyLeafHAlignment _hAlignment;
		private StickyTextStyle _textStyle;
		/// <summary>
		/// Deserialized lazily on first use in CreateLeavesIfMeetCondition.
		/// </summary>
		private ICustomCodeStickyConfiguration _costomCodeStickyConfiguration;
		/// <summary>
		/// Script-driven form: _customCode stays null, so CreateLeavesIfMeetCondition takes the
		/// condition path.
		/// </summary>
		public RuntimeSticky(StandAloneEvaluator condition,StringBuilderWithEvaluator labelBuilder) {
			_condition = condition;
			_labelBuilder = labelBuilder;
			_visible = true;
		}
        public RuntimeSticky(ICustomCodeSticky customCode) {
            _customCode = customCode;
            _visible = true;
        }

        public ICustomCodeSticky CustomCode {
            get { return _customCode; }
        }
        public string Title {
			get {return _title;}
			set{_title = value;}
        }
        public ICustomCodeStickyConfiguration CostomCodeStickyConfiguration {
            get { return _costomCodeStickyConfiguration; }
            set { _costomCodeStickyConfiguration = value; }
		}
        public StickyLeafVAlignment VAlignment {
			get {return _vAlignment;}
			set {_vAlignment = value;}
        }
        public StickyLeafHAlignment HAlignment {
			get {return _hAlignment;}
            set { _hAlignment = value; }
        }
        public StickyTextStyle TextStyle {
			get {return _textStyle;}
			set {_textStyle = value;}
        }

        public bool Visible {
			get {return _visible;}
			set {_visible = value;}
        }
        public int Margin {
			get {return _margin;}
			set {_margin = value;}
        }
        public int MaxWidth {
			get {return _maxWidth;}
			set {_maxWidth = value;}
		}

        public void Dispose() {
        }

		/// <summary>
		/// When custom code is set, the script path is never used. The script path runs only when
		/// ctx is not null. If no providers are produced, nothing is added to the leaf list.
		/// </summary>
		public void CreateLeavesIfMeetCondition(ChartDocumentBase document,RuntimeStickyLeafList leaves,int data_index,EvalContext ctx) {
			string line=null;
            IRuntimeStickyLeafContentIdentifier[] providers = null;
			if(_customCode!=null) {
				if(_costomCodeStickyConfiguration==null)
					_costomCodeStickyConfiguration = _customCode.DeserializeConfiguration(document.SourceSchema.NewsAppearance.Value);
				bool b = _customCode.CheckStickyLeafExists( document,data_index);
				if(b) {
					// Providers are requested only when a leaf exists at this data index;
					// otherwise they stay null.
					_customCode.FormatStickyLeavesTitle(document, data_index, _costomCodeStickyConfiguration, out providers);
				}
			}
			else if(ctx!=null) {
				BV b = _condition.Eval(ctx);
				// A nil result counts as false; any other result is cast to BBoolean, so a
				// non-boolean result throws.
				if(!b.IsNil && ((BBoolean)b).Value) {
					_condition.InitEvalContext(ctx);
					// The two-character sequence backslash-n becomes a real line break, so
					// "High\nLow" written in script shows as two lines.
					line = _labelBuilder.Eval(ctx).Replace("\\n","\n");
					providers = new IRuntimeStickyLeafContentIdentifier[]{new FixedStickyLeafText(line)};
				}
			}
			if(providers!=null) {
                foreach (IRuntimeStickyLeafContentIdentifier provider in providers) {
                    // Each provider's title text becomes the leaf's title.
                    RuntimeStickyLeaf leaf = new RuntimeStickyLeaf(this, provider, provider.TitleText, data_index);
                    leaf.VAlignment = _vAlignment;
                    leaves.AddRuntimeStickyLeaf(leaf);
                }
			}
        }

		public void GetBodyTextFor(ChartDocumentBase document,RuntimeStickyLeaf leaf) {
			string s;
			_customCode.TryGetBodyText(document,leaf.DataIndex,leaf.TextProvider,out s);
		}

		/// <summary>
		/// Case-insensitive, so "TOP" gives Top; any unrecognized value returns def.
		/// </summary>
		public static StickyLeafVAlignment ParseVAlignment(string value,StickyLeafVAlignment def) {
			return value.ToLower()=="top"? StickyLeafVAlignment.Top: value.ToLower()=="bottom"? StickyLeafVAlignment.Bottom: value.ToLower()=="auto"? StickyLeafVAlignment.Auto :def;
        }
		public static StickyLeafHAlignment ParseHAlignment(string value,StickyLeafHAlignment def) {
			return value.ToLower()=="left"? StickyLeafHAlignment.Left: value.ToLower()=="right"? StickyLeafHAlignment.Right: value.ToLower()=="center"? StickyLeafHAlignment.Center :def;
		}
	}

    public class RuntimeStickyLeaf {
        private RuntimeSticky _sticky;
		private StickyLeafVAlignment _valign;
		private int _dataIndex;
        private IRuntimeStickyLeafContentIdentifier _provider;
        private string _titleText;
		private Rectangle _bound;
		private StickyLeafTextStyle _textStyle;
        public RuntimeStickyLeaf(RuntimeSticky sticky, IRuntimeStickyLeafContentIdentifier provider, string label, int dataIndex) {
            _sticky = sticky;
            _provider = provider;
            _titleText = label;
            _dataIndex = dataIndex;
			// A TitleOnly sticky gives a TitleOnly leaf; any other sticky style gives
			// TitleAndBody. The TextStyle setter can change this later.
			_textStyle = sticky.TextStyle == StickyTextStyle.TitleOnly? StickyLeafTextStyle.TitleOnly : StickyLeafTextStyle.TitleAndBody;
		}

        public RuntimeSticky Sticky {
			get {return _sticky;}
		}

		public int DataIndex {
			get {return _dataIndex;}
		}
		public string TitleText {
			get {return _titleText;}
        }
        public IRuntimeStickyLeafContentIdentifier TextProvider {
            get { return _provider; }
        }
        public string BodyText {
            get {
                // A fixed placeholder is shown until the provider reports Complete.
                if (_provider.Status != Velnonex.Environment.VelnonexDocumentStatus.Complete)
                    return "取得中...";
                return _provider.BodyText;
            }
        }
		public StickyLeafTextStyle TextStyle {
			get {return _textStyle;}
			set {_textStyle = value;}
		}

		public Rectangle Bound {
			get {return _bound;}
			set {_bound = value;}
		}
		/// <summary>
		/// The icon sits 1 pixel inside the right edge. It is top-aligned for title-and-body leaves
		/// and centred vertically otherwise: with Right 100, Top 10 and Bottom 40, it lands at x 83
		/// and y (10+40-16)/2 = 17.
		/// </summary>
		public Rectangle IconBound {
			get {return new Rectangle(_bound.Right - 1 - RuntimeSticky.ICON_WIDTH,
				_textStyle==StickyLeafTextStyle.TitleAndBody? _bound.Top:(_bound.Top+_bound.Bottom-RuntimeSticky.ICON_HEIGHT)/2,
				RuntimeSticky.ICON_WIDTH,RuntimeSticky.ICON_HEIGHT);}
		}
		public StickyLeafVAlignment VAlignment {
			get {return _valign;}
			set {_valign=value;}
        }

		/// <summary>
		/// The title wraps within MaxWidth minus the icon width. A title-and-body sticky adds room
		/// for the icon, capped at MaxWidth, and is at least 18 pixels tall. A body is measured at
		/// full MaxWidth and stacked below the title, and 6 pixels of width are added at the end.
		/// For example, a 50x12 title becomes 66x18; with an 80x24 body the result is 86x42.
		/// </summary>
		public Size MeasureSize(Graphics g,Font f) {
			SizeF sz = g.MeasureString(_titleText,f,_sticky.MaxWidth-RuntimeSticky.ICON_WIDTH,StringFormat.GenericDefault);
			if(_sticky.TextStyle==StickyTextStyle.TitleAndBody) {
				sz.Width = Math.Min(_sticky.MaxWidth,sz.Width+RuntimeSticky.ICON_WIDTH);
                sz.Height = Math.Max(sz.Height, RuntimeSticky.ICON_HEIGHT + 2 * RuntimeSticky.ICON_MARGIN);
            }
			if(_textStyle== StickyLeafTextStyle.TitleAndBody) {
				string body = _provider.BodyText;
				if(!String.IsNullOrEmpty(body)) {
					SizeF sz2 = g.MeasureString(body,f,_sticky.MaxWidth,StringFormat.GenericDefault);
					sz = new SizeF(Math.Max(sz.Width,sz2.Width),sz.Height+sz2.Height);
				}
			}
			return new Size((int)sz.Width+6,(int)sz.Height);
		}
	}
}
