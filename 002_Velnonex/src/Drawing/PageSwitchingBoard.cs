/*
 * Cycles through a set of pages in one container area. A stable timer holds the active page for
 * StableTime seconds. A move timer then runs for AnimationTime seconds while Paint draws the
 * active and next pages at positions from a supplied delegate. When the move ends, the next page
 * becomes active and the hold starts again. Each animation tick and the end of a move invalidate
 * the Bound rectangle so the container repaints. ScrollSwitcher provides a delegate that slides
 * pages along one axis.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brarevan;
using Sansa.Runtime;
using Brarevan.LocationOperation;

namespace Velnonex.Drawing {
	public class PageSwitchingBoard {
		private List<PageInfo> _pages;
		private class PageInfo {
			public IPage _content;
			public PageInfo(IPage page) {
				_content = page;
			}
		}
		public interface IPage {
			void Paint(Graphics g, Point point, Rectangle clip);
		}

		/// <summary>
		/// Given the move timer's progression, returns the two pages' offsets, which Paint adds to
		/// DefaultPageLocation.
		/// </summary>
		public delegate void PagePositionDelegate(double progression, out Point active_page_pos, out Point next_page_pos);

		private IPlatformBridge _platform;
		private Control _container;

		private DoubleTimer _moveTimer;
		private IntTimer _stableTimer;

		private double _stableTime; //second
		private double _animationTime; //second

		private Point _defaultPageLocation;
		private BRect _bound; //Invalidate用
		private PagePositionDelegate _pagePositionDelegate;

		public double AnimationTime {
			get { return _animationTime; } 
			set { _animationTime = value; }
		}
		public double StableTime {
			get { return _stableTime; }
			set {  _stableTime = value; }
		}
		public BRect Bound {
			get { return _bound; } 
		}
		public Point DefaultPageLocation {
			get { return _defaultPageLocation; }
			set { _defaultPageLocation = value; }
		}
		public PagePositionDelegate PagePositionAnimation {
			get { return _pagePositionDelegate; }
			set { _pagePositionDelegate = value; }
		}

		private int _activeIndex;

		public PageSwitchingBoard(Control container, IPlatformBridge platform) {
			_container = container;
			_platform = platform;
			_bound = new BRect();
			// On initialize, the handler converts _animationTime to ticks and resets the timer
			// with a 0 to 1 range, whose value Paint reads as progression. Its end handler
			// advances the page.
			_moveTimer = new DoubleTimer(platform,
				new DTimerHandler(
					delegate() {
						_moveTimer.reset(0, 1, platform.getRootTimer().secondToTick(_animationTime));
					},
					delegate() {
						OnAnimationTick();
					}
				).SetEnd(OnEndMoving)
			);
			_stableTimer = new IntTimer(platform, new StableTimerHandler(this));
			_pages = new List<PageInfo>();
		}

		public void AddPage(IPage page) {
			_pages.Add(new PageInfo(page));
		}


		/// <summary>
		/// Begins with a move rather than a hold, so the first transition starts at once.
		/// </summary>
		public void StartSwitching() {
			_moveTimer.Initialize();
		}
		public void StopSwitching() {
			if (_moveTimer.IsActive()) _moveTimer.Abort();
			if (_stableTimer.IsActive()) _stableTimer.Abort();
		}

		/// <summary>
		/// Wraps the last page back to the first.
		/// </summary>
		private int NextActiveIndex() {
			return _activeIndex == _pages.Count - 1 ? 0 : _activeIndex + 1;
		}

		private void OnAnimationTick() {
			if (!_bound.IsEmpty) _container.Invalidate(_bound.Value);
		}
		private void StartMovingToNextPage() {
			_moveTimer.Initialize();
		}
		private void OnEndMoving() {
			_activeIndex = NextActiveIndex();
			_stableTimer.Initialize(); //滞留開始
			if (!_bound.IsEmpty) _container.Invalidate(_bound.Value);
		}

		public void Paint(Graphics g, Rectangle clip) {
			if (_bound.IsEmpty) return;
			// Two pages are drawn only while moving and only when there is more than one page;
			// otherwise the active page sits at the default location.
			if (_moveTimer.IsActive() && _pages.Count > 1) {
				Point active, next;
				_pagePositionDelegate(_moveTimer.value(), out active, out next);
				active.Offset(_defaultPageLocation); //offsetしてくるのが直感的には自然に見えるので
				next.Offset(_defaultPageLocation);
				_pages[_activeIndex]._content.Paint(g, active, clip);
				_pages[NextActiveIndex()]._content.Paint(g, next, clip);
			} else {
				_pages[_activeIndex]._content.Paint(g, _defaultPageLocation, clip);
			}
		}

		#region StableTimerHandler
		//MoveTimerはlambdaを使用
		private class StableTimerHandler : ITimerDownstream {
			private PageSwitchingBoard _parent;
			public StableTimerHandler(PageSwitchingBoard parent) {
				_parent = parent;
			}

			public void oninitialize() {
				// Converts _stableTime seconds to ticks for the hold; when the hold ends, onend
				// starts the next move, closing the cycle.
				int dur = _parent._platform.getRootTimer().secondToTick(_parent._stableTime);
				_parent._stableTimer.reset(0, dur, dur); //滞留時間
			}

			public void onstart() {
			}

			public void onend() {
				_parent.StartMovingToNextPage();
			}

			public void ontick() {
			}
		}
		#endregion
		#region scroll
		public enum ScrollDir {
			ToLeft,
			ToRight,
			ToTop,
			ToBottom
		}

		public class ScrollSwitcher {
			private int _pageLength;
			private ScrollDir _dir;

			public ScrollSwitcher(ScrollDir dir, int pageLength) {
				_dir = dir;
				_pageLength = pageLength;
			}

			/// <summary>
			/// move is the distance covered so far, and the next page trails one page length behind
			/// on the entering side. For example, ToLeft with length 200 and progression 0.25 gives
			/// move 50, active at X -50 and next at X 150.
			/// </summary>
			private void CalcMovingPosition(double progression, out Point active_page_pos, out Point next_page_pos) {
				int move = (int)(_pageLength * progression);
				Point active = new Point(), next = new Point();
				switch (_dir) {
					case ScrollDir.ToBottom:
						active.Y = move;
						next.Y = move - _pageLength;
						break;
					case ScrollDir.ToTop:
						active.Y = -move;
						next.Y = -move + _pageLength;
						break;
					case ScrollDir.ToRight:
						active.X = move;
						next.X = move - _pageLength;
						break;
					case ScrollDir.ToLeft:
						active.X = -move;
						next.X = -move + _pageLength;
						break;
				}
				active_page_pos = active;
				next_page_pos = next;
			}

			public static PagePositionDelegate CreateDelegate(ScrollDir dir, int pageLength) {
				return new ScrollSwitcher(dir, pageLength).CalcMovingPosition;
			}
		}
		#endregion
	}
}
