/*
 * A control with two shapes. In ToolTipMode it is a rounded strip 22 pixels tall with an arrow
 * pointing down at its lower left. In FormMode it is a rounded rectangle whose child controls are
 * shown. Window regions for both shapes are rebuilt on every resize and whenever the control
 * becomes visible. SetMode swaps the active region, and OnPaint fills and borders the current one.
 * The button at the top right is tracked through hover state. Clicking it, or pressing Space,
 * expands the tooltip into the form and raises ExpandToForm. In FormMode, clicking it or pressing
 * Escape raises FormClose.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Velnonex.Forms {
	//cslint: no-unused-variables
	public class SuperToolTipControl : UserControl {

		public interface IImageProvider {
			Image GetCrossImage(bool hovering);
			Image GetDropDownImage(bool hovering);
		}

		public enum Mode {
			ToolTipMode,
			FormMode
		}

		private const int CORNER_RADIUS = 11;
		private const int ARROW_HEIGHT = 12;
		private const int ARROW_TOP_X = 3;
		private const int ARROW_ROOT_X1 = 11;
		private const int ARROW_ROOT_X2 = 23;
		private const int ICON_SIZE = 20;

		/// <summary>
		/// Shared by every instance. OnPaint calls it unconditionally, so it must be assigned
		/// before any instance paints.
		/// </summary>
		public static IImageProvider _imageProvider;

		private Mode _mode;
		private Region _toolTipRegion;
		private Region _formRegion;
		private bool _hoveringOnButton;

		public event EventHandler ExpandToForm;
		public event EventHandler FormClose;

		public SuperToolTipControl() {
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.BorderStyle = BorderStyle.None;

			this.BackColor = SystemColors.Info;
			_mode = Mode.ToolTipMode;
		}

		public void SetMode(Mode mode) {
			if (_mode == mode)
				return;

			// Child controls are shown only in FormMode.
			bool visible = mode == Mode.FormMode;

			foreach (Control c in this.Controls)
				c.Visible = visible;

			_mode = mode;
			// While hidden, only the mode changes. OnVisibleChanged rebuilds and applies the
			// region for the current mode once the control is shown.
			if (this.Visible)
				this.Region = _mode == Mode.ToolTipMode ? _toolTipRegion : _formRegion;
		}

		public Mode CurrentMode {
			get {
				return _mode;
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);

			// Releases the two Region objects this control created.
			ClearRegion();
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;

			// Order of painting: the region fill and border come first, then base.OnPaint, then
			// the text and the button image on top.
			if (_mode == Mode.ToolTipMode) {
				g.FillRegion(SystemBrushes.Info, _toolTipRegion);
				DrawToolTipBorder(g);
			}
			else {
				g.FillRegion(SystemBrushes.Info, _formRegion);
				DrawFormBorder(g);
			}
			base.OnPaint(e);

			Brush brush = new SolidBrush(this.ForeColor);
			g.DrawString(this.Text, this.Font, brush, TextLocation(g));
			brush.Dispose();

			// A drop-down image in ToolTipMode and a cross in FormMode, each in its hover or
			// normal variant.
			g.DrawImage(_mode == Mode.ToolTipMode ? _imageProvider.GetDropDownImage(_hoveringOnButton) : _imageProvider.GetCrossImage(_hoveringOnButton), ButtonRectangle().Location);
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);

			// Both region shapes depend on Width and Height, so they are rebuilt on every resize.
			CreateRegion();
		}
		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);

			if (this.Visible)
				CreateRegion();
		}

		protected override void OnClick(EventArgs e) {
			base.OnClick(e);

			MouseEventArgs me = e as MouseEventArgs;
			// Acts only on a left click while the pointer is over ButtonRectangle.
			if (me != null && me.Button == MouseButtons.Left && _hoveringOnButton) {
				if (_mode == Mode.ToolTipMode) {
					if (ExpandToForm != null)
						ExpandToForm(this, e);
					// The event fires before the switch, so handlers still see CurrentMode as
					// ToolTipMode.
					SetMode(Mode.FormMode);
				}
				else {
					if (FormClose != null)
						FormClose(this, e);
				}
			}
		}

		/// <summary>
		/// Escape closes in FormMode, Space expands in ToolTipMode, and Return clicks
		/// AcceptButtonEx in FormMode. Every key is still passed on to the base.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData) {
			if (keyData == Keys.Escape && _mode == Mode.FormMode) {
				if (FormClose != null)
					FormClose(this, new EventArgs());
			}
			else if (keyData == Keys.Space && _mode == Mode.ToolTipMode) {
				if (ExpandToForm != null)
					ExpandToForm(this, null);
				SetMode(Mode.FormMode);
			}
			else if (keyData == Keys.Return && _mode == Mode.FormMode && _acceptButtonEx != null) {
				_acceptButtonEx.PerformClick();
			}
			return base.ProcessDialogKey(keyData);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			bool on = ButtonRectangle().Contains(e.X, e.Y);
			AdjustHoverState(on);
		}
		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			AdjustHoverState(false);
		}

		private Button _acceptButtonEx;
		public Button AcceptButtonEx {
			get {
				return _acceptButtonEx;
			}
			set {
				_acceptButtonEx = value;
			}
		}

		private void CreateRegion() {
			// The previous regions are disposed before new ones are built.
			ClearRegion();

			GraphicsPath path = new GraphicsPath();

			path.FillMode = FillMode.Winding;
			path.StartFigure();

			int W = this.Width - 1;
			int CHW = 22, CHH = 22;

			// Trace: a left half-circle goes from (11,0) down to (11,22). A line runs to the arrow
			// tip at (3,34) and back up to (23,22). The bottom edge runs to W-11, a right
			// half-circle climbs to the top, and the top edge returns to x 10. The shape is 34
			// pixels tall.
			path.AddArc(new Rectangle(0, 0, CHW, CHH), 270, -180);
			path.AddLine(ARROW_ROOT_X1, CHH, ARROW_TOP_X, CHH + ARROW_HEIGHT);
			path.AddLine(ARROW_TOP_X, CHH + ARROW_HEIGHT, ARROW_ROOT_X2, CHH);
			path.AddLine(ARROW_ROOT_X2, CHH, W - ARROW_ROOT_X1, CHH);
			path.AddArc(new Rectangle(W - CHW, 0, CHW, CHH), 90, -180);
			path.AddLine(W - ARROW_ROOT_X1, 0, CORNER_RADIUS - 1, 0);
			path.CloseFigure();

			_toolTipRegion = new Region(path);
			path.Dispose();


			path = new GraphicsPath();
			path.FillMode = FillMode.Winding;

			// Four quarter-arcs at the corners. CloseFigure and the path join them with straight
			// edges, giving a rounded rectangle over the full size.
			path.AddArc(new Rectangle(0, 0, CHW, CHH), 270, -90);
			path.AddArc(new Rectangle(0, this.Height - CHH - 1, CHW, CHH), 180, -90);
			path.AddArc(new Rectangle(this.Width - CHW - 1, this.Height - CHH - 1, CHW, CHH), 90, -90);
			path.AddArc(new Rectangle(this.Width - CHW - 1, 0, CHW, CHH), 0, -90);
			path.CloseFigure();

			_formRegion = new Region(path);
			path.Dispose();

			this.Region = this._mode == Mode.ToolTipMode ? _toolTipRegion : _formRegion;
		}

		private void DrawToolTipBorder(Graphics g) {
			Pen pen = CreateBorderPen();

			g.SmoothingMode = SmoothingMode.HighQuality;

			int W = this.Width;
			int CHW = 22, CHH = 22;
			// The bottom edge is drawn at y 21, one pixel above the region's bottom at 22.
			int Y = 21;
			float d = pen.Width;

			g.DrawArc(pen, new Rectangle(0, 0, CHW, CHH), 270, -180);
			g.DrawLine(pen, ARROW_ROOT_X1, Y, ARROW_TOP_X, Y + ARROW_HEIGHT);
			// The return stroke starts half a pen width (1 pixel) above the tip.
			g.DrawLine(pen, ARROW_TOP_X, (float)(Y + ARROW_HEIGHT - d / 2), ARROW_ROOT_X2, Y);
			g.DrawLine(pen, ARROW_ROOT_X2, Y, W - ARROW_ROOT_X1, Y);
			g.DrawArc(pen, new RectangleF(W - CHW - d, 0, CHW, CHH), 90, -180);
			g.DrawLine(pen, W - ARROW_ROOT_X1, 0, CORNER_RADIUS - 1, 0);

			g.SmoothingMode = SmoothingMode.Default;

			pen.Dispose();
		}

		private void DrawFormBorder(Graphics g) {
			Pen pen = CreateBorderPen();

			g.SmoothingMode = SmoothingMode.HighQuality;

			int A = CORNER_RADIUS;
			int W2 = 22, H = 22;
			float d = pen.Width;

			g.DrawArc(pen, new Rectangle(0, 0, W2, H), 270, -90);
			g.DrawLine(pen, 0, A, 0, this.Height - A);

			g.DrawArc(pen, new RectangleF(0, this.Height - H - d, W2, H), 180, -90);
			g.DrawLine(pen, A, this.Height - d, this.Width - A, this.Height - d);

			g.DrawArc(pen, new RectangleF(this.Width - W2 - d, this.Height - H - d, W2, H), 90, -90);
			g.DrawLine(pen, this.Width - d, A, this.Width - d, this.Height - A);

			g.DrawArc(pen, new RectangleF(this.Width - W2 - d, 0, W2, H), 0, -90);
			g.DrawLine(pen, A, 0, this.Width - A, 0);

			g.SmoothingMode = SmoothingMode.Default;

			pen.Dispose();
		}

		private void AdjustHoverState(bool state) {
			// The cursor changes and the control repaints only on a transition into or out of the
			// button.
			if (_hoveringOnButton != state) {
				_hoveringOnButton = state;
				this.Cursor = state ? Cursors.Hand : Cursors.Default;
				this.Invalidate();
			}
		}

		public Rectangle ButtonRectangle() {
			// x = Width - 11 - 20 + 4 = Width - 27. For a width of 200, the 20x20 button sits at
			// (173,1).
			return new Rectangle(Width - CORNER_RADIUS - ICON_SIZE + (CORNER_RADIUS - 7), 1, ICON_SIZE, ICON_SIZE);
		}

		public Point ArrowPosition() {
			// Returns (3,32), two pixels above the arrow tip at (3,34).
			return new Point(ARROW_TOP_X, 16 * 2);
		}

		PointF TextLocation(Graphics g) {
			SizeF sz = g.MeasureString(this.Text, this.Font);
			//autosizeのために不確定なのでMeasureTrailingSpacesとか指定できない

			return new PointF(CORNER_RADIUS - 2, (22 - sz.Height) / 2f);
		}

		public void AdjustSizeByTipTextSize(SizeF sz) {
			// Width is text width + 35. Height is max(22, text height + 4) + 12. For text of
			// 100x15: 15+4=19 is raised to 22, giving a size of 135x34.
			Size = new Size((int)sz.Width + CORNER_RADIUS + ICON_SIZE + (CORNER_RADIUS - 7), Math.Max(22, (int)sz.Height + 4) + ARROW_HEIGHT);
			//常に枠線と文字の間に4dotの余裕を作る
		}

		private void ClearRegion() {
			if (_toolTipRegion != null)
				_toolTipRegion.Dispose();
			if (_formRegion != null)
				_formRegion.Dispose();
			_toolTipRegion = null;
			_formRegion = null;
		}

		private Pen CreateBorderPen() {
			Pen pen = new Pen(Color.LightGray, 2.0f);
			return pen;
		}

	}

}
