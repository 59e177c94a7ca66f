/*
 * Defines the drawing settings for an order confirmation panel and OrderFormParameter, which
 * describes what an order form is opened for. An OrderFormParameter can only be built through its
 * static factories, with one group per Category, and has no setters. Each factory fills only the
 * fields its category reads. The read-only properties then switch on the category to choose where
 * the stock profile, exchange list and volume limit come from.
 */
using System.Drawing;

using Velnonex.Values;
using Velnonex.Data;
using Velnonex.Drawing;
using Brarevan;

namespace Velnonex.Ordering {
/// <summary>
/// Named, configurable elements for the confirmation panel; CreateElements gives each one its id
/// and default value.
/// </summary>
public class OrderConfirmDrawingSettings : DrawingSettingsBase {
	public DSInt rowHeight, headerWidth, bodyWidth;
	public DSFont labelFont; 
	public DSFont numberFont;
	public DSInt numberFontYOffset;
	public DSPenStyle framePen, delimiterPen;
	public DSBrush labelColor, buyColor, sellColor, numberColor;

	/// <summary>
	/// Full panel width, which is the label column plus the value column; with the defaults this is
	/// 96 + 248 = 344 pixels.
	/// </summary>
	public int totalWidth {get {return headerWidth.V + bodyWidth.V;}}

	public OrderConfirmDrawingSettings(string id) : base(id) {}
	protected override void CreateElements() {
		rowHeight = DefinePositiveInt("rowHeight", 24);
		headerWidth = DefinePositiveInt("headerWidth", 96);
		bodyWidth = DefinePositiveInt("bodyWidth", 248);
		labelFont = DefineFont("labelFont", "ＭＳ ゴシック", 10.5f);
		numberFont = DefineFont("numberFont", "ＭＳ ゴシック", 11);
		// This is the only numeric element here defined with DefineInt and not DefinePositiveInt,
		// so it may be negative; its default of -1 lifts number text by one pixel.
		numberFontYOffset = DefineInt("numberFontYOffset", -1);
		framePen = DefinePenStyle("framePen", Color.DarkOliveGreen, BPenStyle.DashStyle.Dot, 1);
		delimiterPen = DefinePenStyle("delimiterPen", Color.DarkOliveGreen, BPenStyle.DashStyle.Dot, 1);
		labelColor= DefineBrush("labelColor", Color.White);
		buyColor = DefineBrush("buyColor", Color.Red);
		sellColor = DefineBrush("sellColor", Color.LightBlue);
		numberColor = DefineBrush("numberColor", Color.LightCyan);
		}

	}

//OrderFormで新規建posを発注する時の情報。新規建pos専用。OrderFormParameterから分離しておきたい情報。
public class NewPositionSimpleOrderItem {
	public int price;
	}

/// <summary>
/// Use the static factories to build this; the private constructor only fixes the category, and
/// every other field is left as the factory sets it.
/// </summary>
public class OrderFormParameter { 
	public enum Category { NewPosition, ClosePosition, Change }
	/// <summary>
	/// ForAll and WholeMixedPosition share the value of MultiplePosition, and ParticularPosition
	/// shares the value of SpecifiedElement, so comparisons cannot tell the aliases apart.
	/// </summary>
	public enum ClosePositionType { MultiplePosition, SpecifiedElement, GenhikiGenwatasi, ForAll = MultiplePosition, WholeMixedPosition = MultiplePosition, ParticularPosition = SpecifiedElement }

	private OrderFormParameter(Category c) {
		_category = c;
		}
	private Category _category;
	private AbstractStockProfile _stockProfile;
	private NewPositionSimpleOrderItem _newPositionInfo;
	private TradePositionItem _position;
	private TradeOrderItem _targetOrder; //アクティブなORDER
	/// <summary>
	/// Null means the whole position is targeted and not a single element; MaximumVolume and the
	/// close factories depend on this distinction.
	/// </summary>
	private TradePositionItem.Element _positionElement;
	private ClosePositionType _closeType;

	public Category OrderCategory { get {return _category;} }
	public ClosePositionType CloseType { get {return _closeType;} }

	public TradePositionItem CurrentPosition { get { return _position;} }
	public TradePositionItem.Element PositionElement { get { return _positionElement; } }
	public TradeOrderItem CurrentOrder { get { return _targetOrder; } } 

	/// <summary>
	/// Only the three-argument ForNewPosition sets this; every other factory leaves it null.
	/// </summary>
	public NewPositionSimpleOrderItem NewPositionInfo { get { return _newPositionInfo; } }

	/// <summary>
	/// For Change this is the existing order's volume. Otherwise it is the volume still free to
	/// close: the whole position's total minus the volume already being ordered, or the same
	/// difference for the single element when one is set. Example: a total of 1000 with 300
	/// ordering gives 700.
	/// </summary>
	public int MaximumVolume {
		get {
			if (_category == Category.Change) return _targetOrder.Volume;
			else if (_positionElement == null) return _position.TotalVolume - _position.TotalOrderingVolume;
			else return _positionElement.Volume - _positionElement.OrderingVolume; 
			}
		}
	
	/// <summary>
	/// NewPosition returns the stored profile, which is null after the parameterless
	/// ForNewPosition. The other categories read it from the position's or the order's stock.
	/// </summary>
	public AbstractStockProfile StockProfile {
		get {
			switch(_category) {
				case Category.NewPosition: return _stockProfile; 
				case Category.ClosePosition: return _position.Stock.Profile; 
				case Category.Change: return _targetOrder.Stock.Profile; 
				}
			return null;
			}
		}

	/// <summary>
	/// A NewPosition without a stock yields an empty array, not null. A close for a deal type that
	/// OrderingUtil.IsShinnyo accepts is limited to the position's own market, and so is a change.
	/// Otherwise every exchange the profile lists is offered.
	/// </summary>
	public StockExchange[] GetStockExchangeList() {
		switch(_category) {
			case Category.NewPosition: 
				if(_stockProfile!=null) return _stockProfile.GetStockExhcnageArray(); 
				else return new StockExchange[0];
			case Category.ClosePosition: 
				if(!OrderingUtil.IsShinnyo(_position.DealType)) return _position.Stock.Profile.GetStockExhcnageArray();
				else return new StockExchange[]{_position.Stock.Market};
			case Category.Change: return new StockExchange[]{_targetOrder.Stock.Market}; 
			}
		return null; 
		} 

	public bool CanChangeVolume { get {return _category != Category.Change;} }

	public static OrderFormParameter ForNewPosition() {
		OrderFormParameter p = new OrderFormParameter(Category.NewPosition);
		p._stockProfile = null;
		p._positionElement = null;
		return p;	
		}

	public static OrderFormParameter ForNewPosition(AbstractStockProfile stock) {
		OrderFormParameter p = new OrderFormParameter(Category.NewPosition);
		p._stockProfile = stock;
		p._positionElement = null;
		return p;	
		}

	public static OrderFormParameter ForNewPosition(AbstractStockProfile stock, NewPositionSimpleOrderItem info) {
		OrderFormParameter p = new OrderFormParameter(Category.NewPosition);
		p._stockProfile = stock;
		p._positionElement = null;
		p._newPositionInfo = info;
		return p;
		}


	public static OrderFormParameter ForNewPosition(TradeOrderItem item) {
		OrderFormParameter p = new OrderFormParameter(Category.NewPosition);
		p._stockProfile = item.Stock.Profile;
		p._positionElement = null;
		p._targetOrder = item;
		return p;	
		}

	/// <summary>
	/// The caller supplies the close type and element directly; pass a null element to target the
	/// whole position.
	/// </summary>
	public static OrderFormParameter ForClosePosition(TradePositionItem position, ClosePositionType closetype, TradePositionItem.Element element) {
		OrderFormParameter p = new OrderFormParameter(Category.ClosePosition);
		p._position = position;
		p._closeType = closetype;
		p._positionElement = element;
		return p;
		}

	/// <summary>
	/// The close type and element are taken from the order. When IsClosePositionDetailAvailable is
	/// true, the element is null and the type is MultiplePosition; otherwise the order's target
	/// element is used with SpecifiedElement.
	/// </summary>
	public static OrderFormParameter ForClosePosition(TradeOrderItem order) {
		OrderFormParameter p = new OrderFormParameter(Category.ClosePosition);
		p._targetOrder = order;
		p._position = order.TargetPosition;
		if(order.IsClosePositionDetailAvailable) {
			p._positionElement = null;
			p._closeType = ClosePositionType.MultiplePosition;
			}		
		else {
			p._positionElement = order.TargetPositionElement;
			p._closeType = ClosePositionType.SpecifiedElement;
			}
		return p;		
		}

	/// <summary>
	/// This uses the same element selection as ForClosePosition(order), but the category is Change,
	/// so CanChangeVolume is false and MaximumVolume is the order's own volume.
	/// </summary>
	public static OrderFormParameter ForChangeOrder(TradeOrderItem order) {
		OrderFormParameter p = new OrderFormParameter(Category.Change);
		p._targetOrder = order;
		p._position = order.TargetPosition;
		if(order.IsClosePositionDetailAvailable) {
			p._positionElement = null;
			p._closeType = ClosePositionType.MultiplePosition;
			}			
		else {
			p._positionElement = order.TargetPositionElement;
			p._closeType = ClosePositionType.SpecifiedElement;
			}
		return p;			
		}
	}


}
