using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System;
using ContentAlignment=System.Drawing.ContentAlignment;

namespace Brarevan.LocationOperation.Internal
{
	/// <summary>
	/// Sends one input rectangle down two paths. The branch gets its part first and the trunk gets
	/// the rest, each passed through RectOp.EmptyUnlessPositive first.
	/// </summary>
	public abstract class BranchRectOp : TrunkRectOp
	{
		RectOp _branch;
		protected abstract void OperateBranch(Rectangle rect, out Rectangle branch, out Rectangle trunk);
		
		/// <summary>
		/// The first Bind fills the branch and every later Bind goes to the trunk. The builder
		/// depends on this: the op appended right after a branch op becomes its branch, and after
		/// CloseBranch the next op lands on the trunk.
		/// </summary>
		public override void Bind(RectOp br)
		{
			if(_branch == null) {
				_branch = br;
				return;
			}
			base.Bind(br);
		}
		
		/// <summary>
		/// An empty input skips OperateBranch and sends empty rectangles down both paths, so a
		/// whole subtree collapses at once. The branch is always notified before the trunk.
		/// </summary>
		public override void Rect(Rectangle rect)
		{
			Rectangle b;
			Rectangle t;
			if(rect.IsEmpty) {
				b = Rectangle.Empty;
				t = Rectangle.Empty;
			}else {
				OperateBranch(rect, out b, out t);
			}
			if(_branch != null) {
				_branch.Rect(RectOp.EmptyUnlessPositive(b));
			}
			if(_trunk != null) {
				_trunk.Rect(RectOp.EmptyUnlessPositive(t));
			}
		}
		
		public RectOp Branch
		{
			get { return _branch; }
		}
	}
	
	public class NotifyRectangleOperator : NOPRectOp
	{
		protected D _d;
		
		public delegate void D(Rectangle rect);
		
		public NotifyRectangleOperator(D d)
		{
			_d = d;
		}
		
		public D Notify
		{
			get { return _d; }
			set { _d = value; }
		}
		
		public override void Rect(Rectangle rect)
		{
			// A null delegate is skipped, but the rectangle is still passed on. Notify can replace
			// the delegate after construction.
			if(_d != null) {
				_d(rect);
			}
			base.Rect (rect);
		}
	}
	
	public class ControlBindOperator : NOPRectOp
	{
		Control _target;
		bool _autoVisible;
		
		public ControlBindOperator(Control target, bool autovisible)
		{
			_target = target;
			_autoVisible = autovisible;
		}
		
		public override void Rect(Rectangle rect)
		{
			_target.Location = rect.Location;
			_target.Size = rect.Size;
			if(_autoVisible) {
				// When autoVisible is set, an empty rectangle hides the control. Location and Size
				// are still applied even then.
				_target.Visible = !rect.IsEmpty;
			}
			base.Rect (rect);
		}
	}
	
	public class BRectBindOperator : NOPRectOp
	{
		BRect _target;
		
		public BRectBindOperator(BRect target)
		{
			_target = target;
		}
		
		public override void Rect(Rectangle rect)
		{
			_target.Set(rect);
			base.Rect (rect);
		}
	}
	
	public sealed class ShiftRectangleOperator : UnaryRectOp
	{
		int _x;
		int _y;
		int _width;
		int _height;
		
		public ShiftRectangleOperator(int x, int y, int width, int height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}
		
		protected override Rectangle Operate(Rectangle rect)
		{
			// Each offset is added to its field and nothing is clamped. For example, Shrink(3) on
			// (0,0,100,50) gives (3,3,94,44). A large border can produce a negative size.
			return new Rectangle(rect.X + _x, rect.Y + _y, rect.Width + _width, rect.Height + _height);
		}
	}
	
	public sealed class CutRectangleOperator : UnaryRectOp
	{
		SplitDir _dir;
		int _length;
		
		public CutRectangleOperator(SplitDir dir, int length)
		{
			_dir = dir;
			_length = length;
		}
		
		/// <summary>
		/// Top and Left move the origin and shrink the rectangle. Bottom and Right only shrink it.
		/// For example, Left with 10 on (0,0,100,50) gives (10,0,90,50). Any other direction gives
		/// an empty rectangle.
		/// </summary>
		protected override Rectangle Operate(Rectangle rect)
		{
			switch(_dir)
			{
			case SplitDir.Top:
				return new Rectangle(rect.X, rect.Y + _length, rect.Width, rect.Height - _length);
			case SplitDir.Bottom:
				return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height - _length);
			case SplitDir.Left:
				return new Rectangle(rect.X + _length, rect.Y, rect.Width - _length, rect.Height);
			case SplitDir.Right:
				return new Rectangle(rect.X, rect.Y, rect.Width - _length, rect.Height);
			default:
				return Rectangle.Empty;
			}
		}
	}
	
	public sealed class CenteringRectangleOperator : UnaryRectOp
	{
		bool _horizontal;
		int _size;
		
		public CenteringRectangleOperator(bool horizontal, int size)
		{
			_horizontal = horizontal;
			_size = size;
		}
				
		/// <summary>
		/// This uses integer halving. For example, a width of 101 with a size of 20 gives an x of
		/// rect.X+50-10. A size wider than the rectangle starts before rect.X. Only one axis is
		/// changed.
		/// </summary>
		protected override Rectangle Operate(Rectangle rect)
		{
			if(_horizontal) {
				return new Rectangle(rect.X + rect.Width / 2 - _size / 2, rect.Y, _size, rect.Height);
			}else {
				return new Rectangle(rect.X, rect.Y + rect.Height / 2 - _size / 2, rect.Width, _size);
			}
		}
	}
	
	public sealed class SideRectangleOperator : UnaryRectOp
	{
		SplitDir _dir;
		int _margin;
		int _width;
		int _height;
		
		public SideRectangleOperator(SplitDir dir, int margin, int width, int height)
		{
			_dir = dir;
			_margin = margin;
			_width = width;
			_height = height;
		}
		
		/// <summary>
		/// The result lies outside the rectangle, aligned to its X or Y, and its own size ignores
		/// the rectangle's size. For example, Right with a margin of 4 on (0,0,100,50) at 30x20
		/// gives (104,0,30,20).
		/// </summary>
		protected override Rectangle Operate(Rectangle rect)
		{
			switch(_dir)
			{
			case SplitDir.Top:
				return new Rectangle(rect.X, rect.Y - _margin - _height, _width, _height);
			case SplitDir.Bottom:
				return new Rectangle(rect.X, rect.Bottom + _margin, _width, _height);
			case SplitDir.Left:
				return new Rectangle(rect.X - _margin - _width, rect.Y, _width, _height);
			case SplitDir.Right:
				return new Rectangle(rect.Right + _margin, rect.Y, _width, _height);
			default:
				return Rectangle.Empty;
			}			
		}		
	}
	
	public sealed class MinSizeRectangleOperator : UnaryRectOp
	{
		int _minWidth;
		int _minHeight;
		
		public MinSizeRectangleOperator(int minwidth, int minheight)
		{
			_minWidth = minwidth;
			_minHeight = minheight;
		}
		
		protected override Rectangle Operate (Rectangle rect)
		{
			// Falling short on either dimension gives Rectangle.Empty, which empties every branch
			// op further down.
			if(rect.Width < _minWidth || rect.Height < _minHeight) {
				return Rectangle.Empty;
			}else {
				return rect;
			}
		}		
	}
	
	public sealed class CornerOffsetRectangleOperator : UnaryRectOp
	{
		RectCorner _corner;
		int _offsetX;
		int _offsetY;
		int _width;
		int _height;
		
		public CornerOffsetRectangleOperator(RectCorner corner, int offsetX, int offsetY, int width, int height)
		{
			_corner = corner;
			_offsetX = offsetX;
			_offsetY = offsetY;
			_width = width;
			_height = height;
		}
		
		protected override Rectangle Operate(Rectangle rect)
		{
			// Right and Bottom are exclusive edges (X+Width). For example, BottomRight on
			// (0,0,100,50) with an offset of (-30,-20) and a size of 30x20 gives (70,30,30,20).
			int x = (_corner==RectCorner.TopLeft || _corner == RectCorner.BottomLeft) ? rect.X : rect.Right;
			int y = (_corner==RectCorner.TopLeft || _corner == RectCorner.TopRight) ? rect.Y : rect.Bottom;
			
			return new Rectangle(x + _offsetX, y + _offsetY, _width, _height);
		}
	}
	
	public sealed class ContentAlignmentRectangleOperator : UnaryRectOp
	{
		ContentAlignment _align;
		int _margin;
		int _width;
		int _height;
		
		public ContentAlignmentRectangleOperator(ContentAlignment align, int margin, int width, int height)
		{
			_align = align;
			_margin = margin;
			_width = width;
			_height = height;
		}
		
		/// <summary>
		/// The margin applies only on edge-aligned axes, not centred ones. For example, MiddleRight
		/// with a margin of 4 on (0,0,100,50) at 30x20 gives x=66 and y=15. Any unlisted value
		/// falls to right or bottom.
		/// </summary>
		protected override Rectangle Operate(Rectangle rect)
		{
			int x;
			if(_align == ContentAlignment.TopLeft || _align == ContentAlignment.MiddleLeft || _align == ContentAlignment.BottomLeft) {
				x = rect.X + _margin;
			}else if(_align == ContentAlignment.TopCenter || _align == ContentAlignment.MiddleCenter || _align == ContentAlignment.BottomCenter) {
				x = rect.X + (rect.Width - _width) / 2;
			}else {
				x = rect.Right - _margin - _width;
			}
			
			int y;
			if(_align == ContentAlignment.TopLeft || _align == ContentAlignment.TopCenter || _align == ContentAlignment.TopRight) {
				y = rect.Y + _margin;
			}else if(_align == ContentAlignment.MiddleLeft || _align == ContentAlignment.MiddleCenter || _align == ContentAlignment.MiddleRight) {
				y = rect.Y + (rect.Height - _height) / 2;
			}else {
				y = rect.Bottom - _margin - _height;
			}
			
			return new Rectangle(x,y, _width, _height);
		}		
	}
	
	public class TeeRectangleOperator : BranchRectOp
	{
		protected override void OperateBranch (Rectangle rect, out Rectangle branch, out Rectangle trunk)
		{
			// Both paths get the same rectangle, so two chains can lay out over one area.
			branch = rect;
			trunk = rect;
		}
	}
	
	public abstract class SplitBranchRectangleOperatorBase : BranchRectOp
	{
		protected SplitDir _branchDir;
		
		/// <summary>
		/// The branch takes bsize from the chosen edge and the trunk gets the remainder. For
		/// example, Top with 20 on (0,0,100,50) gives a branch of (0,0,100,20) and a trunk of
		/// (0,20,100,30). A bsize larger than the side gives the trunk a negative extent.
		/// </summary>
		protected override void OperateBranch(Rectangle rect, out Rectangle branch, out Rectangle trunk)
		{
			int bsize = BranchSize(rect);
			switch(_branchDir)
			{
			case SplitDir.Top:
				branch = new Rectangle(rect.X, rect.Y, rect.Width, bsize);
				trunk = new Rectangle(rect.X, rect.Y + bsize, rect.Width, rect.Height - bsize);
				break;
			case SplitDir.Bottom:
				branch = new Rectangle(rect.X, rect.Bottom - bsize, rect.Width, bsize);
				trunk = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height - bsize);
				break;
			case SplitDir.Left:
				branch = new Rectangle(rect.X, rect.Y, bsize, rect.Height);
				trunk = new Rectangle(rect.X + bsize, rect.Y, rect.Width - bsize, rect.Height);
				break;
			case SplitDir.Right:
				branch = new Rectangle(rect.Right - bsize, rect.Y, bsize, rect.Height);
				trunk = new Rectangle(rect.X, rect.Y, rect.Width - bsize, rect.Height);
				break;
			default:
				branch = Rectangle.Empty;
				trunk = Rectangle.Empty;
				break;
			}
		}
		
		protected abstract int BranchSize(Rectangle rect);
		
	}
	
	public sealed class SplitRatioBranchRectangleOperator : SplitBranchRectangleOperatorBase
	{
		float _splitRatio;
		int _branchMinSize;
		
		public SplitRatioBranchRectangleOperator(SplitDir dir, float ratio, int minsize)
		{
			_branchDir = dir;
			_splitRatio = ratio;
			_branchMinSize = minsize;
		}
		
		protected override int BranchSize(Rectangle rect)
		{
			int wholesize = (_branchDir == SplitDir.Top || _branchDir == SplitDir.Bottom) ? rect.Height: rect.Width;
			// The cast truncates toward zero. For example, a width of 105 at 0.3 gives 31.5, which
			// becomes 31. With a minsize of 40 this returns 0, so the branch gets zero size and
			// the trunk keeps everything.
			int BranchSize = (int)(wholesize*_splitRatio);
			return BranchSize >= _branchMinSize ? BranchSize:0;
		}
	}
	
	public sealed class SplitFixedSizeBranchRectangleOperator : SplitBranchRectangleOperatorBase
	{
		int _splitSize;
		int _minWholeSize;
		
		public SplitFixedSizeBranchRectangleOperator(SplitDir dir, int split_size, int min_whole_size)
		{
			_branchDir = dir;
			_splitSize = split_size;
			_minWholeSize = min_whole_size;
		}
		
		protected override int BranchSize(Rectangle rect)
		{
			int dim = (_branchDir == SplitDir.Top || _branchDir == SplitDir.Bottom) ? rect.Height : rect.Width;
			// If the whole side is shorter than the minimum, the branch size is 0 and the trunk
			// keeps the full rectangle. A minimum of 0 always splits.
			return dim >= _minWholeSize ? _splitSize : 0;
		}		
	}

	public sealed class SplitLateBindFixedSizeBranchRectangleOperator : SplitBranchRectangleOperatorBase
	{
		RectOp.RuntimeInt _splitSize;
		RectOp.RuntimeInt _minWholeSize;
		
		public SplitLateBindFixedSizeBranchRectangleOperator(SplitDir dir, RectOp.RuntimeInt split_size, RectOp.RuntimeInt min_whole_size)
		{
			_branchDir = dir;
			_splitSize = split_size;
			_minWholeSize = min_whole_size;
		}
		
		protected override int BranchSize(Rectangle rect)
		{
			int dim = (_branchDir == SplitDir.Top || _branchDir == SplitDir.Bottom) ? rect.Height : rect.Width;
            // Both delegates are called on every Rect call. A null minimum means the split always
            // applies, but split_size is always invoked. For example, a size of 24 with a minimum
            // of 100 and a width of 80 gives 0.
            return (_minWholeSize == null || dim >= _minWholeSize()) ? _splitSize() : 0;
		}		
	}

	public sealed class DynamicBranchOperator : BranchRectOp
	{
		RectOp.RuntimeBool _condition;
		
		public DynamicBranchOperator(RectOp.RuntimeBool cond)
		{
			_condition = cond;
		}
		
		protected override void OperateBranch(Rectangle rect, out Rectangle branch, out Rectangle trunk)
		{
			// The condition is evaluated on every Rect call. The chosen path gets the whole
			// rectangle and the other gets Rectangle.Empty.
			if(_condition()) {
				branch = rect;
				trunk = Rectangle.Empty;
			}else {
				branch = Rectangle.Empty;
				trunk = rect;
			}
		}
	}
}

namespace Brarevan.LocationOperation
{
	using Internal;

	public class RectangleOperatorBuilder
	{
		RectOp _root;
		Internal.TrunkRectOp _trunk;
		Stack<Internal.BranchRectOp> _branchNodes;
		int _margin;
		
		public RectangleOperatorBuilder()
		{
			_branchNodes = new Stack<Internal.BranchRectOp>();
		}
		
		public RectangleOperatorBuilder(int margin) : this()
		{
			_margin = margin;
		}

		public int Margin
		{
			get{ return _margin; }
		}

		public RectangleOperatorBuilder SetMargin(int margin)
		{
			_margin = margin;
			return this;
		}

		/// <summary>
		/// This returns null if nothing was appended.
		/// </summary>
		public RectOp Finish()
		{
			return _root;
		}

		/// <summary>
		/// The first op becomes the root. Every later op binds to the current attach point and then
		/// becomes the new attach point, so plain appends form a single chain.
		/// </summary>
		void AppendTrunkInternal(Internal.TrunkRectOp op)
		{
			if(_root == null) {
				//no parent
				_root = op;
			}else {
				if(_trunk == null) throw new InvalidOperationException("RectangleOp構築エラー");
				_trunk.Bind(op);
			}
			_trunk = op;
		}

        void AppendBranchInternal(Internal.BranchRectOp op)
		{
			_branchNodes.Push(op);
			AppendTrunkInternal(op);
		}
		
		/// <summary>
		/// Tee, SplitRatioで生じたBranchを分岐前のレベルに戻す。Split/Cut/Moveの適用先がTrunkのまま
		/// になってしまうため、入れ子でなくシーケンシャルに指定したい場合に呼ぶ
		/// </summary>
		public RectangleOperatorBuilder CloseBranch()
		{
			// Stack.Pop throws InvalidOperationException when no branch is open. If nothing was
			// appended since the branch op, its branch slot is still free, so the next op becomes
			// the branch rather than the trunk.
			Internal.BranchRectOp op = _branchNodes.Pop();
			_trunk = op;
			return this;
		}
		
		public RectangleOperatorBuilder ProbeBRect(BRect r)
		{
			AppendTrunkInternal(new Internal.BRectBindOperator(r));
			return this;
		}
		
		public RectangleOperatorBuilder ProbeControlAutoVisible(Control c)
		{
			AppendTrunkInternal(new ControlBindOperator(c, true));
			return this;
		}
		
		public RectangleOperatorBuilder ProbeControl(Control c)
		{
			AppendTrunkInternal(new ControlBindOperator(c, false));
			return this;
		}

		public RectangleOperatorBuilder Append(RectOp op)
		{
			// The cast throws InvalidCastException for a RectOp that is not a TrunkRectOp.
			AppendTrunkInternal((Internal.TrunkRectOp)op);
			return this;
		}
		
		public RectangleOperatorBuilder AppendBranch(Internal.BranchRectOp op)
		{
			AppendBranchInternal(op);
			return this;
		}
		
		public RectangleOperatorBuilder Condition(RectOp.RuntimeBool cond)
		{
			AppendBranchInternal(new Internal.DynamicBranchOperator(cond));
			return this;
		}
		
		public RectangleOperatorBuilder HCenter(int width)
		{
			AppendTrunkInternal(new CenteringRectangleOperator(true, width));
			return this;
		}
		
		public RectangleOperatorBuilder VCenter(int height)
		{
			AppendTrunkInternal(new CenteringRectangleOperator(false, height));
			return this;
		}
		
		/// <summary>
		/// Drawの外枠等
		/// </summary>
		public RectangleOperatorBuilder Shrink(int border_width)
		{
			ShiftRectangleOperator op = new ShiftRectangleOperator(border_width, border_width, -border_width*2, -border_width*2);
			AppendTrunkInternal( op );
			return this;
		}
		
		public RectangleOperatorBuilder Move(int dx, int dy)
		{
			ShiftRectangleOperator op = new ShiftRectangleOperator(dx, dy, 0, 0);
			AppendTrunkInternal( op );
			return this;
		}
		
		public RectangleOperatorBuilder Cut(SplitDir dir, int length)
		{
			CutRectangleOperator op = new CutRectangleOperator(dir, length);
			AppendTrunkInternal(op);
			return this;
		}
		
		public RectangleOperatorBuilder Tee()
		{
			TeeRectangleOperator op = new TeeRectangleOperator();
			AppendBranchInternal(op);
			return this;
		}
		
		public RectangleOperatorBuilder SplitRatio(SplitDir branch, float ratio, int minsize)
		{		
			SplitRatioBranchRectangleOperator op = new SplitRatioBranchRectangleOperator(branch, ratio, minsize);
			AppendBranchInternal( op );
			return this;
		}
		
		public RectangleOperatorBuilder SplitFixed(SplitDir branch, int size, int minWhole)
		{		
			SplitFixedSizeBranchRectangleOperator op = new SplitFixedSizeBranchRectangleOperator(branch, size, minWhole);
			AppendBranchInternal( op );
			return this;		
		}

        public RectangleOperatorBuilder SplitFixed(SplitDir branch, RectOp.RuntimeInt size, RectOp.RuntimeInt minWhole)
		{		
			SplitLateBindFixedSizeBranchRectangleOperator op = new SplitLateBindFixedSizeBranchRectangleOperator(branch, size, minWhole);
			AppendBranchInternal( op );
			return this;		
		}

		public RectangleOperatorBuilder SplitFixed(SplitDir branch, int size)
		{		
			SplitFixedSizeBranchRectangleOperator op = new SplitFixedSizeBranchRectangleOperator(branch, size, 0);
			AppendBranchInternal( op );
			return this;		
		}
        
        public RectangleOperatorBuilder SplitFixed(SplitDir branch, RectOp.RuntimeInt size)
		{		
			SplitLateBindFixedSizeBranchRectangleOperator op = new SplitLateBindFixedSizeBranchRectangleOperator(branch, size, null);
			AppendBranchInternal( op );
			return this;		
		}
		
		public RectangleOperatorBuilder SplitTop(int size)
		{
			return SplitFixed(SplitDir.Top, size);
		}
		
		public RectangleOperatorBuilder SplitLeft(int size)
		{
			return SplitFixed(SplitDir.Left, size);
		}

		public RectangleOperatorBuilder Right(int width, int height)
		{
			// _margin is copied when the op is built, so a later SetMargin does not change ops
			// that were already appended.
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Right, _margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder Left(int width, int height)
		{
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Left, _margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder Above(int width, int height)
		{
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Top, _margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder Bottom(int width, int height)
		{
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Bottom, _margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder RightMM(int margin, int width, int height)
		{
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Right, margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder LeftMM(int margin, int width, int height)
		{
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Left, margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder AboveMM(int margin, int width, int height)
		{
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Top, margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder BottomMM(int margin, int width, int height)
		{
			SideRectangleOperator op = new SideRectangleOperator(SplitDir.Bottom, margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder CornerOffset(RectCorner corner, int offsetX, int offsetY, int width, int height)
		{
			CornerOffsetRectangleOperator op = new CornerOffsetRectangleOperator(corner, offsetX, offsetY, width, height);
			AppendTrunkInternal(op);
			return this;
		}

		public RectangleOperatorBuilder ContentAlignment(ContentAlignment align, int width, int height)
		{
			ContentAlignmentRectangleOperator op = new ContentAlignmentRectangleOperator(align, Margin, width, height);
			AppendTrunkInternal(op);
			return this;
		}
		
		/// <summary>
		/// コントロールのコンテンツをRectに対し指定位置にPlaceする
		/// </summary>
		public RectangleOperatorBuilder PlaceControl(ContentAlignment align, Control control)
		{
			// control.Width and control.Height are read once, at build time, not at each layout.
			return PlaceControl(align, control, control.Width, control.Height);
		}
		
		/// <summary>
		/// コントロールのコンテンツをRectに対し指定位置にPlaceする
		/// </summary>
		public RectangleOperatorBuilder PlaceControl(ContentAlignment align, Control control, int width, int height)
		{
			// The control then gets the aligned rectangle, which is not its own size.
			ContentAlignmentRectangleOperator op = new ContentAlignmentRectangleOperator(align, Margin, width, height);
			AppendTrunkInternal(op);
			return ProbeControl(control);
		}
		
		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder LeftControl(Control control)
		{
			return LeftControl(control, control.Width, control.Height);
		}
	
		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder LeftControl(Control control, int width, int height)
		{
			Left(width, height);
			return ProbeControl(control);
		}		
	
		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder RightControl(Control control)
		{
			return RightControl(control, control.Width, control.Height);
		}
		
		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder RightControlMM(Control control, int margin)
		{
			return RightControlMM(control, margin, control.Width, control.Height);
		}

		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder RightControl(Control control, int width, int height)
		{
			Right(width, height);
			return ProbeControl(control);
		}
		
		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder RightControlMM(Control control, int margin, int width, int height)
		{
			RightMM(margin, width, height);
			return ProbeControl(control);
		}
		
		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder BottomControl(Control control)
		{
			return BottomControl(control, control.Width, control.Height);
		}

		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder BottomControl(Control control, int width, int height)
		{
			Bottom(width, height);
			return ProbeControl(control);
		}

		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder AboveControl(Control control)
		{
			return AboveControl(control, control.Width, control.Height);
		}

		/// <summary>
		/// ターゲットのコントロールにRectを適用する
		/// </summary>
		public RectangleOperatorBuilder AboveControl(Control control, int width, int height)
		{
			Above(width, height);
			return ProbeControl(control);
		}
	}
}
