using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Pelrelia.Windows
{
	public partial class ScreenRegionEditorWindow : Window
	{
		/// <summary>
		/// The Result values are only set by OnSave and stay 0 if the dialog is closed any other
		/// way.
		/// </summary>
		public double ResultLeft { get; private set; }

		public double ResultTop { get; private set; }

		public double ResultWidth { get; private set; }

		public double ResultHeight { get; private set; }

		public ScreenRegionEditorWindow(string title, string instruction, string regionHint, string saveButtonText, double screenLeft, double screenTop, double width, double height)
		{
			this.InitializeComponent();
			base.Title = title;
			this.InstructionText.Text = instruction;
			this.RegionHintText.Text = regionHint;
			this.SaveRegionButton.Content = saveButtonText;
			// Work area and placement are applied on Loaded, so the region is set against the
			// final window bounds.
			base.Loaded += delegate(object _, RoutedEventArgs _)
			{
				this._workArea = SystemParameters.WorkArea;
				base.Left = this._workArea.Left;
				base.Top = this._workArea.Top;
				base.Width = this._workArea.Width;
				base.Height = this._workArea.Height;
				// The window covers the work area and the box is placed by its margin, so screen
				// coordinates are shifted to be relative to the work area.
				double left = screenLeft - this._workArea.Left;
				double top = screenTop - this._workArea.Top;
				this.SetRegion(left, top, width, height);
			};
			this.RegionBox.MouseLeftButtonDown += this.OnRegionMouseDown;
			this.RegionBox.MouseMove += this.OnRegionMouseMove;
			this.RegionBox.MouseLeftButtonUp += this.OnRegionMouseUp;
		}

		private void OnRegionMouseDown(object sender, MouseButtonEventArgs e)
		{
			this._dragMode = this.HitTest(e.GetPosition(this.RegionBox));
			if (this._dragMode == ScreenRegionEditorWindow.RegionDragMode.None)
			{
				return;
			}
			// Deltas are taken from this start point, in the same layout units as the margins,
			// against the saved start geometry. Each move recomputes from the start instead of
			// adding up increments.
			this._dragStartPoint = e.GetPosition(this);
			this._dragStartLeft = this.RegionBox.Margin.Left;
			this._dragStartTop = this.RegionBox.Margin.Top;
			this._dragStartWidth = this.RegionBox.Width;
			this._dragStartHeight = this.RegionBox.Height;
			// Capture keeps move and release events coming when a fast drag leaves the box.
			this.RegionBox.CaptureMouse();
			e.Handled = true;
		}

		private void OnRegionMouseMove(object sender, MouseEventArgs e)
		{
			if (this._dragMode != ScreenRegionEditorWindow.RegionDragMode.None)
			{
				Point current = e.GetPosition(this);
				double dx = current.X - this._dragStartPoint.X;
				double dy = current.Y - this._dragStartPoint.Y;
				this.ApplyDrag(dx, dy);
				return;
			}
			// The hover cursor is only updated while no drag is in progress.
			this.RegionBox.Cursor = ScreenRegionEditorWindow.CursorForMode(this.HitTest(e.GetPosition(this.RegionBox)));
		}

		private void OnRegionMouseUp(object sender, MouseButtonEventArgs e)
		{
			this._dragMode = ScreenRegionEditorWindow.RegionDragMode.None;
			this.RegionBox.ReleaseMouseCapture();
			this.RegionBox.Cursor = ScreenRegionEditorWindow.CursorForMode(this.HitTest(e.GetPosition(this.RegionBox)));
		}

		private ScreenRegionEditorWindow.RegionDragMode HitTest(Point point)
		{
			// ActualWidth and ActualHeight are 0 before the first layout pass, so the requested
			// size is used instead.
			double width = (this.RegionBox.ActualWidth > 0.0) ? this.RegionBox.ActualWidth : this.RegionBox.Width;
			double height = (this.RegionBox.ActualHeight > 0.0) ? this.RegionBox.ActualHeight : this.RegionBox.Height;
			bool left = point.X <= 12.0;
			bool right = point.X >= width - 12.0;
			bool top = point.Y <= 12.0;
			bool bottom = point.Y >= height - 12.0;
			bool topLeft = point.X <= 16.0 && point.Y <= 16.0;
			bool topRight = point.X >= width - 16.0 && point.Y <= 16.0;
			bool bottomLeft = point.X <= 16.0 && point.Y >= height - 16.0;
			bool bottomRight = point.X >= width - 16.0 && point.Y >= height - 16.0;
			// Corner zones (16) overlap the edge zones (12), so corners are tested before edges.
			// On a very small box several flags can be true, and bottom-right takes priority.
			if (bottomRight)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeBottomRight;
			}
			if (topLeft)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeTopLeft;
			}
			if (topRight)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeTopRight;
			}
			if (bottomLeft)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeBottomLeft;
			}
			if (left)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeLeft;
			}
			if (right)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeRight;
			}
			if (top)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeTop;
			}
			if (bottom)
			{
				return ScreenRegionEditorWindow.RegionDragMode.ResizeBottom;
			}
			return ScreenRegionEditorWindow.RegionDragMode.Move;
		}

		private static Cursor CursorForMode(ScreenRegionEditorWindow.RegionDragMode mode)
		{
			Cursor result;
			switch (mode)
			{
			case ScreenRegionEditorWindow.RegionDragMode.ResizeLeft:
			case ScreenRegionEditorWindow.RegionDragMode.ResizeRight:
				result = Cursors.SizeWE;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeTop:
			case ScreenRegionEditorWindow.RegionDragMode.ResizeBottom:
				result = Cursors.SizeNS;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeTopLeft:
			case ScreenRegionEditorWindow.RegionDragMode.ResizeBottomRight:
				result = Cursors.SizeNWSE;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeTopRight:
			case ScreenRegionEditorWindow.RegionDragMode.ResizeBottomLeft:
				result = Cursors.SizeNESW;
				break;
			default:
				result = Cursors.SizeAll;
				break;
			}
			return result;
		}

		private void ApplyDrag(double dx, double dy)
		{
			double left = this._dragStartLeft;
			double top = this._dragStartTop;
			double width = this._dragStartWidth;
			double height = this._dragStartHeight;
			switch (this._dragMode)
			{
			case ScreenRegionEditorWindow.RegionDragMode.Move:
				this.SetRegion(left + dx, top + dy, width, height);
				return;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeRight:
				width = this._dragStartWidth + dx;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeBottom:
				height = this._dragStartHeight + dy;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeBottomRight:
				width = this._dragStartWidth + dx;
				height = this._dragStartHeight + dy;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeLeft:
				width = this._dragStartWidth - dx;
				left = this._dragStartLeft + dx;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeTop:
				height = this._dragStartHeight - dy;
				top = this._dragStartTop + dy;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeTopLeft:
				width = this._dragStartWidth - dx;
				left = this._dragStartLeft + dx;
				height = this._dragStartHeight - dy;
				top = this._dragStartTop + dy;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeTopRight:
				width = this._dragStartWidth + dx;
				height = this._dragStartHeight - dy;
				top = this._dragStartTop + dy;
				break;
			case ScreenRegionEditorWindow.RegionDragMode.ResizeBottomLeft:
				width = this._dragStartWidth - dx;
				left = this._dragStartLeft + dx;
				height = this._dragStartHeight + dy;
				break;
			}
			// Only these modes move the left or top edge, so only they need re-anchoring after the
			// minimum clamp. The right and bottom modes get their minimum from SetRegion.
			if (this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeLeft || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeTop || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeTopLeft || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeTopRight || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeBottomLeft)
			{
				width = Math.Max(120.0, width);
				height = Math.Max(80.0, height);
				if (this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeLeft || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeTopLeft || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeBottomLeft)
				{
					// Keeps the right edge fixed after the minimum-size clamp. For example, with
					// start left 100, width 200 and dx 150, the width of 50 becomes 120, so left =
					// 100 + (200 - 120) = 180, and the right edge stays at 300.
					left = this._dragStartLeft + (this._dragStartWidth - width);
				}
				if (this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeTop || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeTopLeft || this._dragMode == ScreenRegionEditorWindow.RegionDragMode.ResizeTopRight)
				{
					// Keeps the bottom edge fixed when the minimum height overrides the drag, in
					// the same way as the left-edge case.
					top = this._dragStartTop + (this._dragStartHeight - height);
				}
			}
			this.SetRegion(left, top, width, height);
		}

		private void SetRegion(double left, double top, double width, double height)
		{
			width = Math.Max(120.0, width);
			height = Math.Max(80.0, height);
			// The Max keeps the clamp's maximum at or above 0 when the region is wider than the
			// work area. Otherwise Math.Clamp would throw.
			left = Math.Clamp(left, 0.0, Math.Max(0.0, this._workArea.Width - width));
			// Keeps the box below the 48-high toolbar strip at the top of the grid. The Max stops
			// Math.Clamp from getting a maximum below its minimum, which throws, when the region
			// is taller than the space left.
			top = Math.Clamp(top, 48.0, Math.Max(48.0, this._workArea.Height - height));
			this.RegionBox.Margin = new Thickness(left, top, 0.0, 0.0);
			this.RegionBox.Width = width;
			this.RegionBox.Height = height;
		}

		private void OnSave(object sender, RoutedEventArgs e)
		{
			// Turns the work-area-relative margin back into screen coordinates for the caller.
			this.ResultLeft = this._workArea.Left + this.RegionBox.Margin.Left;
			this.ResultTop = this._workArea.Top + this.RegionBox.Margin.Top;
			this.ResultWidth = this.RegionBox.Width;
			this.ResultHeight = this.RegionBox.Height;
			base.DialogResult = new bool?(true);
			base.Close();
		}

		private const double MinRegionWidth = 120.0;

		private const double MinRegionHeight = 80.0;

		private const double EdgeHitThickness = 12.0;

		private const double CornerHitThickness = 16.0;

		private Rect _workArea;

		private ScreenRegionEditorWindow.RegionDragMode _dragMode;

		private Point _dragStartPoint;

		private double _dragStartLeft;

		private double _dragStartTop;

		private double _dragStartWidth;

		private double _dragStartHeight;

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
