/*
 * Holds the state of one price drag and drop: source form, stock and the sashine value. The static
 * current instance is replaced by StartDrag, which disposes any previous one, cleared by
 * ClearCurrentDragging and read through CurrentDraggingInfo. Each instance lazily renders one
 * bitmap per CursorStatusT value, showing a label and the value, and keeps an icon handle for
 * each. GetCurrentHIcon picks the handle that matches CursorStatus, and Dispose frees the bitmaps
 * and handles created so far.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Velnonex.Data;

namespace Velnonex.Ordering {

public class OrderDraggingInfo {
	Form _sourceForm;
	Stock _stock;
	int _sashine;
	Bitmap _dragImage;
	IntPtr _dragImageHIcon;
	Bitmap _orderImage;
	IntPtr _orderImageHIcon;
	Bitmap _reserveImage;
	IntPtr _reserveImageHIcon;
	CursorStatusT _cursorStatus;
	
	// 現在、ドラッグ中のオブジェクト簡素化のための staticメンバ
	// ドラッグ&ドロップ中に Windows以外のアプリ内部や他アプリへのドラッグ時、スレッド情報な
	// どが失われるのに備えて、staticで持っておく。
	static OrderDraggingInfo _draggingInfo;
	
	public enum CursorStatusT {
		None,
		Ordering,
		Reserving,
	}
	
	public OrderDraggingInfo(Form owner, Stock stock, int sashine) {
		_sourceForm = owner;
		_stock = stock;
		_sashine = sashine;
		_cursorStatus = CursorStatusT.None;
	}
	
	public int Sashine {
		get { return _sashine; }
	}
	public Stock Stock {
		get { return _stock; }
	}
	public Form SourceForm {
		get { return _sourceForm; }
	}
	public CursorStatusT CursorStatus {
		get { return _cursorStatus; }
		set { _cursorStatus = value; }
	}
	/// <summary>
	/// Only the bitmap is tested, since each handle is created right after its bitmap.
	/// </summary>
	public void Dispose() {
		if (_dragImage != null) {
			_dragImage.Dispose();
			DestroyIcon(_dragImageHIcon);
		}
		if (_orderImage != null) {
			_orderImage.Dispose();
			DestroyIcon(_orderImageHIcon);
		}
		if (_reserveImage != null) {
			_reserveImage.Dispose();
			DestroyIcon(_reserveImageHIcon);
		}
	}
	/// <summary>
	/// Handles from Bitmap.GetHicon are not freed with the bitmap, so Dispose destroys them through
	/// this call.
	/// </summary>
	[DllImport("user32.dll", CharSet=CharSet.Auto)]
	private static extern bool DestroyIcon(IntPtr handle);
	
	/// <summary>
	/// Built on the first call only; later calls ignore target and return the cached image, and the
	/// three getters work the same way.
	/// </summary>
	public Image GetDragImage(Control target) {
		if (_dragImage == null) {
			_dragImage = CreateDragDropImage(target, CursorStatusT.None, _sashine);
			_dragImageHIcon = _dragImage.GetHicon();
		}
		return _dragImage;
	}
	public Image GetOrderDropImage(Control target) {
		if (_orderImage == null) {
			_orderImage = CreateDragDropImage(target, CursorStatusT.Ordering, _sashine);
			_orderImageHIcon = _orderImage.GetHicon();
		}
		return _orderImage;
	}
	public Image GetReserveDropImage(Control target) {
		if (_reserveImage == null) {
			_reserveImage = CreateDragDropImage(target, CursorStatusT.Reserving, _sashine);
			_reserveImageHIcon = _reserveImage.GetHicon();
		}
		return _reserveImage;
	}
	private Bitmap CreateDragDropImage(Control target, CursorStatusT status, int sashine) {
		Font font = SystemFonts.DefaultFont;
		string txt;
		// Values under 10000 get group separators and the yen sign, e.g. 9800 gives "9,800円";
		// larger values are plain digits, e.g. 12345 gives "12345".
		if (sashine < 10000) {
			txt = string.Format("{0:N0}円", sashine);
		}
		else {
			txt = sashine.ToString();
		}
		Graphics graphics = target.CreateGraphics();
		SizeF size = graphics.MeasureString(txt, font);
		// Width is the measured text plus 4, capped at 48; height is fixed at 32, with the label
		// drawn at y 3 and the value at y 16.
		Bitmap bitmap = new Bitmap(System.Math.Min(48, (int)size.Width + 4), 32, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		graphics.Dispose();
		graphics = Graphics.FromImage(bitmap);
		Rectangle rc = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
		graphics.FillRectangle(Brushes.Black, rc);
		graphics.DrawRectangle(Pens.DarkGreen, rc.X, rc.Y, rc.Width-1, rc.Height-1);
		// The label depends on the status and is gold for None and red for the other two.
		graphics.DrawString((status == CursorStatusT.Ordering) ? "発注" : (status == CursorStatusT.None) ? "指値" : "予約",
				font, (status == CursorStatusT.None) ? Brushes.Gold : Brushes.Red, 2, 3);
		graphics.DrawString(txt, font, Brushes.Gold, 2, 16);
		graphics.Dispose();
		return bitmap;
	}
	public IntPtr DraggingHIcon {
		get { return _dragImageHIcon; }
	}
	public IntPtr OrderingHIcon {
		get { return _orderImageHIcon; }
	}
	public IntPtr ReservingHIcon {
		get { return _reserveImageHIcon; }
	}
	/// <summary>
	/// A handle stays IntPtr.Zero until its matching Get...Image call has built it.
	/// </summary>
	public IntPtr GetCurrentHIcon() {
		if (_cursorStatus == CursorStatusT.Reserving) {
			return ReservingHIcon;
		}
		if (_cursorStatus == CursorStatusT.Ordering) {
			return OrderingHIcon;
		}
		return DraggingHIcon;
	}
	public static OrderDraggingInfo StartDrag(Form owner, Stock stock, int sashine) {
		if (_draggingInfo != null) {
			_draggingInfo.Dispose();
		}
		_draggingInfo = new OrderDraggingInfo(owner, stock, sashine);
		return _draggingInfo;
	}
	public static void ClearCurrentDragging() {
		if (_draggingInfo != null) {
			_draggingInfo.Dispose();
		}
		_draggingInfo = null;
	}
	public static OrderDraggingInfo CurrentDraggingInfo {
		get { return _draggingInfo; }
	}
}
}
