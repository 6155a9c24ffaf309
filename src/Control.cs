using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CyveDex.Controls
{
	/// <summary>
	/// Types of border drawn around a control
	/// </summary>
	public enum BorderType
	{
		/// <summary>
		/// No border
		/// </summary>
		None = 0,
		/// <summary>
		/// A bevel that stands out of the surface
		/// </summary>
		Raised = 1,
		/// <summary>
		/// A bevel sunk into the surface
		/// </summary>
		Sunken = 2
	}

	/// <summary>
	/// Base of the CyveDex controls: draws the background and border, and paints the control
	/// through Repaint, either in full or only where the control itself redraws
	/// </summary>
	public abstract class Control : System.Windows.Forms.Control
	{
		/// <summary>
		/// Brush of the background, following BackColor
		/// </summary>
		protected Brush backBrush;

		/// <summary>
		/// Set when the control is resized; cleared by the derived control once it has laid out again
		/// </summary>
		protected bool resized;

		private BorderType borderType;
		private double borderWidth;
		private Rectangle displayRectangle;
		private ToolTip toolTip;
		private string toolTipText;
		// Repaints asked for and not yet done; a full one wins over partial ones
		private bool repaintQueued;
		private bool fullRedrawQueued;
		private object queueLock = new object();

		/// <summary>
		/// Raised when a property changes
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised to find the object known by a name; answered by the hosting program
		/// </summary>
		public event ObjectSearchEventHandler ObjectSearch;

		/// <summary>
		/// Creates the control with a raised border of 0.1 of its width
		/// </summary>
		protected Control()
		{
			borderType = BorderType.Raised;
			borderWidth = 0.1;
			toolTipText = "";
			backBrush = new SolidBrush(BackColor);
			// The control paints all of itself in Repaint, so nothing erases it before a partial
			// repaint.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// Sets or gets the type of the control's border
		/// </summary>
		public virtual BorderType BorderType
		{
			get {return borderType;}
			set
			{
				if (borderType != value)
				{
					borderType = value;
					AddToQueue(true);
					OnPropertyChanged("BorderType");
				}
			}
		}

		/// <summary>
		/// Sets or gets the width of the border: 0 - 0.5 as a proportion of the control's width,
		/// or 1 or more as a number of pixels
		/// </summary>
		public virtual double BorderWidth
		{
			get {return borderWidth;}
			set
			{
				if (borderWidth != value)
				{
					borderWidth = value;
					AddToQueue(true);
					OnPropertyChanged("BorderWidth");
				}
			}
		}

		/// <summary>
		/// Gets the client area less the border, as last calculated by CalculateDisplayRectangle
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get {return displayRectangle;}
		}

		/// <summary>
		/// Sets or gets the tooltip shown over the control
		/// </summary>
		[Category("Control"), DefaultValue(""), Description("Gets or sets the ToolTip shown over the Control")]
		public string ToolTipText
		{
			get {return toolTipText;}
			set
			{
				toolTipText = value;
				if (toolTip == null)
					toolTip = new ToolTip();
				toolTip.SetToolTip(this, value);
			}
		}

		/// <summary>
		/// Calculates DisplayRectangle from the client area and the border
		/// </summary>
		protected void CalculateDisplayRectangle()
		{
			Rectangle rect = ClientRectangle;
			int border = BorderPixels();
			rect.Inflate(-border, -border);
			displayRectangle = rect;
		}

		// Width of the border in pixels
		private int BorderPixels()
		{
			if (borderType == BorderType.None)
				return 0;
			if (borderWidth <= 0.5)
				return (int)(ClientRectangle.Width * borderWidth);
			return (int)borderWidth;
		}

		/// <summary>
		/// Paints the control. On a full redraw the background and border are painted here; the
		/// derived control then draws its content.
		/// </summary>
		/// <param name="FullRedraw">True to redraw the whole control</param>
		/// <param name="g">Graphics object to draw into</param>
		public virtual void Repaint(bool FullRedraw, Graphics g)
		{
			if (!FullRedraw)
				return;
			Rectangle client = ClientRectangle;
			g.FillRectangle(backBrush, client);
			int border = BorderPixels();
			if (border <= 0)
				return;
			Point[] topLeft = new Point[] {
				new Point(client.Left, client.Bottom), new Point(client.Left, client.Top), new Point(client.Right, client.Top),
				new Point(client.Right - border, client.Top + border), new Point(client.Left + border, client.Top + border),
				new Point(client.Left + border, client.Bottom - border)};
			Point[] bottomRight = new Point[] {
				new Point(client.Left, client.Bottom), new Point(client.Right, client.Bottom), new Point(client.Right, client.Top),
				new Point(client.Right - border, client.Top + border), new Point(client.Right - border, client.Bottom - border),
				new Point(client.Left + border, client.Bottom - border)};
			// The lit side is top-left on a raised border and bottom-right on a sunken one.
			bool raised = borderType == BorderType.Raised;
			g.FillPolygon(raised ? SystemBrushes.ControlLightLight : SystemBrushes.ControlDark, topLeft);
			g.FillPolygon(raised ? SystemBrushes.ControlDark : SystemBrushes.ControlLightLight, bottomRight);
		}

		/// <summary>
		/// Clips the Graphics object to DisplayRectangle
		/// </summary>
		/// <param name="g">Graphics object to clip</param>
		protected void SetDisplayRegion(Graphics g)
		{
			g.IntersectClip(displayRectangle);
		}

		/// <summary>
		/// Asks for a repaint from any thread, without waiting for the control's thread; does
		/// nothing before the control has a window
		/// </summary>
		/// <param name="FullRedraw">True to redraw the whole control</param>
		public void AddToQueue(bool FullRedraw)
		{
			if (!IsHandleCreated)
				return;
			lock (queueLock)
			{
				fullRedrawQueued |= FullRedraw;
				if (repaintQueued)
					return;
				repaintQueued = true;
			}
			BeginInvoke(new MethodInvoker(DoQueuedRepaint));
		}

		// Runs on the control's thread: a queued full redraw goes through a paint, partial ones are
		// drawn straight onto the control.
		private void DoQueuedRepaint()
		{
			bool full;
			lock (queueLock)
			{
				if (!repaintQueued)
					return;
				full = fullRedrawQueued;
				repaintQueued = false;
				fullRedrawQueued = false;
			}
			if (full)
				Invalidate();
			else if (!IsDisposed)
			{
				Graphics g = CreateGraphics();
				Repaint(false, g);
				g.Dispose();
			}
		}

		/// <summary>
		/// A paint asked for by the system, or by a queued full redraw, redraws everything
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			lock (queueLock)
			{
				repaintQueued = false;
				fullRedrawQueued = false;
			}
			Repaint(true, e.Graphics);
			base.OnPaint(e);
		}

		/// <summary>
		/// Marks the control as resized
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			resized = true;
			base.OnResize(e);
		}

		/// <summary>
		/// Makes the background brush follow BackColor
		/// </summary>
		protected override void OnBackColorChanged(EventArgs e)
		{
			backBrush = new SolidBrush(BackColor);
			AddToQueue(true);
			base.OnBackColorChanged(e);
		}

		/// <summary>
		/// Raises PropertyChanged
		/// </summary>
		/// <param name="PropertyName">Name of the changed property</param>
		protected void OnPropertyChanged(string PropertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(PropertyName));
		}

		/// <summary>
		/// Called when a property of one of the control's sub-objects changes
		/// </summary>
		protected virtual void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			AddToQueue(false);
		}

		/// <summary>
		/// Hands a search for an object by name on to the ObjectSearch event
		/// </summary>
		/// <param name="Name">Name of the object to find</param>
		/// <returns>The object found, or null when nobody answers</returns>
		protected object OnObjectSearch(string Name)
		{
			ObjectSearchEventHandler handler = ObjectSearch;
			if (handler == null)
				return null;
			return handler(Name);
		}

		/// <summary>
		/// Connects the control to its channels
		/// </summary>
		public abstract void Connect();

		/// <summary>
		/// Disconnects the control from its channels
		/// </summary>
		public abstract void Disconnect();
	}
}
