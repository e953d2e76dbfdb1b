/*
 * Shows a WPF dialog where the user moves and resizes a rectangle over the desktop work area, and
 * returns the rectangle's screen position and size. Once loaded, the window covers the work area,
 * and the given screen coordinates become margins relative to that window. Pressing the mouse on
 * the box picks a drag mode by hit testing. Each move event rebuilds the geometry from the saved
 * start state in ApplyDrag. Every change goes through SetRegion, which enforces the minimum size
 * and the bounds. OnSave converts the margins back to screen coordinates and closes with a true
 * dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelrelia.Windows
{
	public partial class ScreenRegionEditorWindow : Window
	{
		/// <summary>
		/// The Result properties are set only in OnSave, so they stay zero if the dialog closes any
		/// other way.
		/// </summary>
		public double ResultLeft { get; private set; }

		public double ResultTop { get; private set; }

		public double ResultWidth { get; private set; }

		public double ResultHeight { get; private set; }

		public ScreenRegionEditorWindow(string title, string instruction, string regionHint, string saveButtonText, double screenLeft, double screenTop, double width, double height)
		{
			InitializeComponent();
			Title = title;
			InstructionText.Text = instruction;
			RegionHintText.Text = regionHint;
			SaveRegionButton.Content = saveButtonText;
			// The region is placed here because the conversion needs the work-area origin. For
			// example, a work-area top of 40 and a screenTop of 100 give a margin of 60, which
			// SetRegion then raises to 48.
			Loaded += (_, _) =>
			{
				_workArea = SystemParameters.WorkArea;
				Left = _workArea.Left;
				Top = _workArea.Top;
				Width = _workArea.Width;
				Height = _workArea.Height;
				double left = screenLeft - _workArea.Left;
				double top = screenTop - _workArea.Top;
				SetRegion(left, top, width, height);
			};
			// Only the box gets these handlers, so a press outside it starts no drag. Mouse
			// capture keeps move and up events arriving when the pointer leaves the box.
			RegionBox.MouseLeftButtonDown += OnRegionMouseDown;
			RegionBox.MouseMove += OnRegionMouseMove;
			RegionBox.MouseLeftButtonUp += OnRegionMouseUp;
		}

		private void OnRegionMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The box-relative position is used so the hit bands line up with the box's own edges.
			_dragMode = HitTest(e.GetPosition(RegionBox));
			if (_dragMode == RegionDragMode.None)
			{
				return;
			}
			// Deltas are taken from this start point, in the same layout units as the margins,
			// against the saved start geometry. Each move recomputes from the start instead of
			// adding up increments.
			_dragStartPoint = e.GetPosition(this);
			_dragStartLeft = RegionBox.Margin.Left;
			_dragStartTop = RegionBox.Margin.Top;
			_dragStartWidth = RegionBox.Width;
			_dragStartHeight = RegionBox.Height;
			RegionBox.CaptureMouse();
			e.Handled = true;
		}

		private void OnRegionMouseMove(object sender, MouseEventArgs e)
		{
			// During a drag the pointer moves the box. Otherwise the pointer only hovers, and the
			// cursor is updated to show which action a press would start.
			if (_dragMode != RegionDragMode.None)
			{
				Point current = e.GetPosition(this);
				double dx = current.X - _dragStartPoint.X;
				double dy = current.Y - _dragStartPoint.Y;
				ApplyDrag(dx, dy);
				return;
			}
			RegionBox.Cursor = CursorForMode(HitTest(e.GetPosition(RegionBox)));
		}

		private void OnRegionMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Releasing the button ends any drag, and the cursor is refreshed for the spot where
			// the pointer now rests.
			_dragMode = RegionDragMode.None;
			RegionBox.ReleaseMouseCapture();
			RegionBox.Cursor = CursorForMode(HitTest(e.GetPosition(RegionBox)));
		}

		/// <summary>
		/// Corners use a 16-unit band and are tested before the 12-unit edges, so a point near a
		/// corner resizes both axes. For example, with a width of 200, the point (195, 5) gives
		/// ResizeTopRight. Anything not near an edge is Move.
		/// </summary>
		private RegionDragMode HitTest(Point point)
		{
			// ActualWidth is still 0 before the first layout pass, so the width that was set is
			// used instead.
			double width = (RegionBox.ActualWidth > 0.0) ? RegionBox.ActualWidth : RegionBox.Width;
			double height = (RegionBox.ActualHeight > 0.0) ? RegionBox.ActualHeight : RegionBox.Height;
			bool left = point.X <= EdgeHitThickness;
			bool right = point.X >= width - EdgeHitThickness;
			bool top = point.Y <= EdgeHitThickness;
			bool bottom = point.Y >= height - EdgeHitThickness;
			bool topLeft = point.X <= CornerHitThickness && point.Y <= CornerHitThickness;
			bool topRight = point.X >= width - CornerHitThickness && point.Y <= CornerHitThickness;
			bool bottomLeft = point.X <= CornerHitThickness && point.Y >= height - CornerHitThickness;
			bool bottomRight = point.X >= width - CornerHitThickness && point.Y >= height - CornerHitThickness;
			if (bottomRight)
			{
				return RegionDragMode.ResizeBottomRight;
			}
			if (topLeft)
			{
				return RegionDragMode.ResizeTopLeft;
			}
			if (topRight)
			{
				return RegionDragMode.ResizeTopRight;
			}
			if (bottomLeft)
			{
				return RegionDragMode.ResizeBottomLeft;
			}
			if (left)
			{
				return RegionDragMode.ResizeLeft;
			}
			if (right)
			{
				return RegionDragMode.ResizeRight;
			}
			if (top)
			{
				return RegionDragMode.ResizeTop;
			}
			if (bottom)
			{
				return RegionDragMode.ResizeBottom;
			}
			return RegionDragMode.Move;
		}

		private static Cursor CursorForMode(RegionDragMode mode)
		{
			switch (mode)
			{
			case RegionDragMode.ResizeLeft:
			case RegionDragMode.ResizeRight:
				return Cursors.SizeWE;
			case RegionDragMode.ResizeTop:
			case RegionDragMode.ResizeBottom:
				return Cursors.SizeNS;
			case RegionDragMode.ResizeTopLeft:
			case RegionDragMode.ResizeBottomRight:
				return Cursors.SizeNWSE;
			case RegionDragMode.ResizeTopRight:
			case RegionDragMode.ResizeBottomLeft:
				return Cursors.SizeNESW;
			default:
				return Cursors.SizeAll;
			}
		}

		/// <summary>
		/// This starts from the saved geometry and applies the whole delta. Edges on the left or
		/// top move the origin and shrink the size by the same amount, so the opposite edge stays
		/// fixed.
		/// </summary>
		private void ApplyDrag(double dx, double dy)
		{
			double left = _dragStartLeft;
			double top = _dragStartTop;
			double width = _dragStartWidth;
			double height = _dragStartHeight;
			switch (_dragMode)
			{
			case RegionDragMode.Move:
				SetRegion(left + dx, top + dy, width, height);
				return;
			case RegionDragMode.ResizeRight:
				width = _dragStartWidth + dx;
				break;
			case RegionDragMode.ResizeBottom:
				height = _dragStartHeight + dy;
				break;
			case RegionDragMode.ResizeBottomRight:
				width = _dragStartWidth + dx;
				height = _dragStartHeight + dy;
				break;
			case RegionDragMode.ResizeLeft:
				width = _dragStartWidth - dx;
				left = _dragStartLeft + dx;
				break;
			case RegionDragMode.ResizeTop:
				height = _dragStartHeight - dy;
				top = _dragStartTop + dy;
				break;
			case RegionDragMode.ResizeTopLeft:
				width = _dragStartWidth - dx;
				left = _dragStartLeft + dx;
				height = _dragStartHeight - dy;
				top = _dragStartTop + dy;
				break;
			case RegionDragMode.ResizeTopRight:
				width = _dragStartWidth + dx;
				height = _dragStartHeight - dy;
				top = _dragStartTop + dy;
				break;
			case RegionDragMode.ResizeBottomLeft:
				width = _dragStartWidth - dx;
				left = _dragStartLeft + dx;
				height = _dragStartHeight + dy;
				break;
			}
			// When the size hits its minimum, the origin is recomputed so the far edge stays put.
			// For example, start left 100, width 200, dx 150: the width is raised to 120 and left
			// becomes 180, so the right edge stays at 300. Right and bottom modes keep the origin
			// fixed, so the minimum in SetRegion is enough for them.
			if (_dragMode == RegionDragMode.ResizeLeft || _dragMode == RegionDragMode.ResizeTop || _dragMode == RegionDragMode.ResizeTopLeft || _dragMode == RegionDragMode.ResizeTopRight || _dragMode == RegionDragMode.ResizeBottomLeft)
			{
				width = Math.Max(MinRegionWidth, width);
				height = Math.Max(MinRegionHeight, height);
				if (_dragMode == RegionDragMode.ResizeLeft || _dragMode == RegionDragMode.ResizeTopLeft || _dragMode == RegionDragMode.ResizeBottomLeft)
				{
					left = _dragStartLeft + (_dragStartWidth - width);
				}
				if (_dragMode == RegionDragMode.ResizeTop || _dragMode == RegionDragMode.ResizeTopLeft || _dragMode == RegionDragMode.ResizeTopRight)
				{
					top = _dragStartTop + (_dragStartHeight - height);
				}
			}
			SetRegion(left, top, width, height);
		}

		private void SetRegion(double left, double top, double width, double height)
		{
			width = Math.Max(MinRegionWidth, width);
			height = Math.Max(MinRegionHeight, height);
			// Math.Max keeps the upper bound from falling below the lower one when the box is
			// larger than the area. For example, a 1920-wide area with width 300 caps left at
			// 1620.
			left = Math.Clamp(left, 0.0, Math.Max(0.0, _workArea.Width - width));
			top = Math.Clamp(top, 48.0, Math.Max(48.0, _workArea.Height - height));
			RegionBox.Margin = new Thickness(left, top, 0.0, 0.0);
			RegionBox.Width = width;
			RegionBox.Height = height;
		}

		private void OnSave(object sender, RoutedEventArgs e)
		{
			// Margins are relative to a window placed at the work-area origin, so adding that
			// origin back gives screen coordinates.
			ResultLeft = _workArea.Left + RegionBox.Margin.Left;
			ResultTop = _workArea.Top + RegionBox.Margin.Top;
			ResultWidth = RegionBox.Width;
			ResultHeight = RegionBox.Height;
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// These minimums are applied in both ApplyDrag and SetRegion.
		/// </summary>
		private const double MinRegionWidth = 120.0;

		private const double MinRegionHeight = 80.0;

		private const double EdgeHitThickness = 12.0;

		private const double CornerHitThickness = 16.0;

		private Rect _workArea;

		private RegionDragMode _dragMode;

		/// <summary>
		/// Recorded in window coordinates because the box itself moves during a drag, which would
		/// shift positions measured against it.
		/// </summary>
		private Point _dragStartPoint;

		private double _dragStartLeft;

		private double _dragStartTop;

		private double _dragStartWidth;

		private double _dragStartHeight;

		/// <summary>
		/// None means no drag is active. Move covers presses in the interior.
		/// </summary>
		private enum RegionDragMode
		{
			None,
			Move,
			ResizeLeft,
			ResizeTop,
			ResizeRight,
			ResizeBottom,
			ResizeTopLeft,
			ResizeTopRight,
			ResizeBottomLeft,
			ResizeBottomRight
		}
	}
}
