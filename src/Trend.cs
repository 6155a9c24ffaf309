/*
 * Draws a scrolling strip chart in which each pixel column of the paper stands for a fixed number
 * of milliseconds, with new columns entering at the right as time passes. A static EventPool
 * shared by every Trend calls OnUpdate, which counts the whole columns elapsed on the Stopwatch
 * clock, stamps a 2000-slot time ring, advances the ring index, hands the step to the traces and
 * queues the control. Repaint lays out scales and paper through Recalculate after a property,
 * child or size change, then composes grid, baseline, marks, traces and cursors off-screen through
 * DrawScrollRegion and RedrawTrendSegment. Mouse handlers drag cursors or set the enabled trace's
 * value from the pointer height. OnUpdate and Repaint both lock the instance, so an update step
 * and a paint do not interleave.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyveDex;
using CyveDex.Channels;

namespace CyveDex.Controls
{
        /// <summary>
        /// Designer attributes: DefaultProperty makes the property grid open on Traces, and
        /// ToolboxBitmap takes the toolbox image from a resource associated with the Trend type.
        /// </summary>
        [ChangeRecord("1.0", "01 01 2003", "A. Developer", "Original version")]
        [ChangeRecord("2.0.1.0", "24 01 2007", "A. Developer", "Tidyed up the display at Freeze and startup.")]
        [Copyright("Copyright 2003-2007 CyveDex Ltd.")]
        [Reference(ProjectNumber = "P9790", ProjectName = "CyveDex")]
        [DefaultProperty("Traces")]
        [ToolboxBitmap(typeof(Trend))]
public class Trend : Control
{
        /// <summary>
        /// Tolerance trimmed from the paper height to form yPointScale, and allowed below
        /// MajorMarksStart when deciding which horizontal grid value counts as major, so rounding
        /// in repeated minor-step additions cannot skip the first major line.
        /// </summary>
        private const double VERY_SMALL_DOUBLE = 1.0E-10;
        /// <summary>
        /// Margin in pixels, used as the side width when a scale is disabled and as the inset at
        /// the top of the paper.
        /// </summary>
        private const int BORDER_WIDTH = 5;
        /// <summary>
        /// Height in pixels of the grid-mark strip; it is also taken off the paper height before
        /// the text and cursor allowances.
        /// </summary>
        private const int GRID_MARK_WIDTH = 10;
        /// <summary>
        /// Number of slots in the time ring; valueIndex and every slot calculation wrap at this
        /// size.
        /// </summary>
        internal const int MAX_DATA_VALUES = 2000;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Set by any change that affects layout; the next Repaint runs Recalculate and clears it.
        /// </summary>
        private bool recalculateRequired;
        private bool drawCursors;
        /// <summary>
        /// Grid line and grid mark spacing in milliseconds, derived by Recalculate from the seconds
        /// properties, so 5 s gives 5000.
        /// </summary>
        private int gridLineInterval;
        private int gridMarkInterval;
        /// <summary>
        /// Vertical mapping handed to traces.UpdateValues: the paper's bottom row and the paper
        /// height less VERY_SMALL_DOUBLE.
        /// </summary>
        private int yPointOffset;
        private double yPointScale;
        /// <summary>
        /// Plotting area: the display rectangle minus the scale strips, the top inset and the text,
        /// cursor and mark allowances; its width is the number of data columns.
        /// </summary>
        private System.Drawing.Rectangle paperRect;
        /// <summary>
        /// paperRect extended downward over the mark strip; cursor layout, scrolling and grid-line
        /// positions are measured from its right edge.
        /// </summary>
        private System.Drawing.Rectangle scrollRect;
        private int leftScaleWidth;
        private int rightScaleWidth;
        /// <summary>
        /// Milliseconds represented by one pixel column, recomputed with each layout.
        /// </summary>
        private int timePerPixel;
        /// <summary>
        /// Milliseconds spanned by the whole paper, timePerPixel times its width; because of the
        /// rounding up, for a positive Range it is never less than Range in milliseconds.
        /// </summary>
        private int actualRange;
        /// <summary>
        /// When true, DrawScrollRegion first fills redrawRgn with the background; a cursor move
        /// sets it and the full-redraw path clears it before drawing.
        /// </summary>
        private bool redrawNeeded;
        /// <summary>
        /// Ring of column stamps in Stopwatch milliseconds; slot valueIndex holds the newest column
        /// and older columns lie at lower slots, wrapping at the end.
        /// </summary>
        private long[] time;
        /// <summary>
        /// Stopwatch time of the newest column; grid positions are measured back from it and
        /// OnUpdate counts elapsed columns from it.
        /// </summary>
        private long previousUpdateTime;
        private long valueIndex;
        /// <summary>
        /// Columns scrolled since the last Repaint, which resets it to 0.
        /// </summary>
        private long scrollAmount;
        /// <summary>
        /// True while a press in a scale strip is dragging the enabled trace's value.
        /// </summary>
        private bool traceGotMouse;
        /// <summary>
        /// Index of the cursor being dragged, or -1 when none is.
        /// </summary>
        private int capturedCursorIndex;
        /// <summary>
        /// Latest pointer X during a cursor drag, applied by Repaint through cursors.MoveCursor.
        /// </summary>
        private int newXPos;
        /// <summary>
        /// Set by a cursor drag; Repaint moves the cursor and then clears it.
        /// </summary>
        private bool cursorMoved;
        /// <summary>
        /// When true, the partial repaint path does not restrict drawing to scrollRgn; it starts
        /// true so the first partial paint covers everything.
        /// </summary>
        private bool redrawAll;
        /// <summary>
        /// Tells the next partial repaint to merge the cursors' text regions into scrollRgn once.
        /// </summary>
        private bool doneRecalculate;
        /// <summary>
        /// Area repainted on an ordinary scroll step; rebuilt by the cursors on layout and on
        /// cursor moves, and the old region is disposed each time it is replaced.
        /// </summary>
        private System.Drawing.Region scrollRgn;
        /// <summary>
        /// Area to clear with the background before the next draw; it collects the areas left by
        /// moved cursors and is emptied after every Repaint.
        /// </summary>
        private System.Drawing.Region redrawRgn;
        /// <summary>
        /// Clip for trace drawing: the paper plus one row at the bottom, since paperRect.Bottom
        /// lies just outside the rectangle yet is the row of a zero baseline.
        /// </summary>
        private System.Drawing.Region traceRgn;
        /// <summary>
        /// One pool shared by every Trend instance; each constructor subscribes OnUpdate to its
        /// UpdateEvent and Dispose removes it.
        /// </summary>
        private static EventPool update_pool = new EventPool(10u);
		/// <summary>
		/// Delegates kept so the same handlers can be removed from a scale, collection or pool that
		/// is replaced or disposed.
		/// </summary>
		private System.ComponentModel.PropertyChangedEventHandler propertyHdlr;
		private ObjectSearchEventHandler  searchHdlr;
		private EventPool.UpdateEventHandler updateEventHandler;
        private bool scaleWidthIsPercent;
        private int scaleWidth;
        private double gridLineEvery;
        private double gridMarkEvery;
        private bool gridEnabled;
        private bool gridMarksEnabled;
        /// <summary>
        /// Visible span in seconds; layout turns it into timePerPixel and actualRange.
        /// </summary>
        private double range;
        /// <summary>
        /// Baseline height as a fraction of the paper, 0 at the bottom.
        /// </summary>
        private double baselinePosition;
        private System.Drawing.Color gridColor;
        private System.Drawing.Color gridMarkColor;
        private bool freeze;
        /// <summary>
        /// Index of the trace that mouse drags write to; -1 or any out-of-range index disables
        /// input.
        /// </summary>
        private int enabledTrace;
        private Scale leftScale;
        private Scale rightScale;
        private TraceCollection traces;
        private CursorCollection cursors;
        private bool useSourceFormat;
        private bool timeLabelsEnabled;
        /// <summary>
        /// Sets defaults, builds the scales and collections and wires their PropertyChanged and
        /// ObjectSearch events to this control. The interval, range and rectangle values here are
        /// placeholders; recalculateRequired makes the first Repaint lay out and replace them.
        /// </summary>
        public Trend()
        {
            this.InitializeComponent();
            this.scaleWidthIsPercent = false;
            this.scaleWidth = 30;
            this.gridLineEvery = 5;
            this.gridMarkEvery = 1;
            this.gridMarksEnabled = true;
            this.gridEnabled = true;
            this.gridColor = System.Drawing.Color.SteelBlue;
            this.gridMarkColor = System.Drawing.Color.LightSteelBlue;
            this.baselinePosition = 0;
            this.range = 10;
            this.freeze = false;
            this.enabledTrace = 0;
            this.useSourceFormat = true;
            this.recalculateRequired = true;
            this.drawCursors = true;
            this.cursorMoved = false;
            this.redrawAll = true;
            this.doneRecalculate = false;
            this.scrollRgn = new System.Drawing.Region();
            this.redrawRgn = new System.Drawing.Region();
            this.traceRgn = new System.Drawing.Region();
            this.timePerPixel = 1000;
            this.actualRange = 10000;
            this.gridLineInterval = 5000;
            this.gridMarkInterval = 1000;
            this.yPointOffset = 0;
            this.yPointScale = 0;
            this.paperRect = System.Drawing.Rectangle.Empty;
            this.scrollRect = System.Drawing.Rectangle.Empty;
            this.leftScaleWidth = 0;
            this.rightScaleWidth = 0;
            this.redrawNeeded = true;
            // All scroll timing is in milliseconds of the Stopwatch clock, which, unlike
            // Environment.TickCount, does not wrap after about 24.9 days of uptime.
            this.previousUpdateTime = Trend.Now();
            this.valueIndex = 0;
            this.scrollAmount = 0;
            this.capturedCursorIndex = -1;
            this.traceGotMouse = false;
            this.newXPos = 0;
            // Every slot starts with the creation time, so the first grid pass reads a real stamp
            // wherever startPos falls instead of 0.
            this.time = new long[Trend.MAX_DATA_VALUES];
            for (int i = 0; i < Trend.MAX_DATA_VALUES; i++)
            {
                this.time[i] = this.previousUpdateTime;
            }
            // Same constructor arguments as ResetLeftScale and ResetRightScale use, so a reset
            // restores this state.
            this.leftScale = new Scale(1);
            this.rightScale = new Scale(0, ScaleMarkPositions.Right, ScaleMarkPositions.Right);
            this.traces = new TraceCollection(true);
            this.cursors = new CursorCollection();
            this.propertyHdlr = new System.ComponentModel.PropertyChangedEventHandler(this.OnChildPropertyChanged);
            this.searchHdlr = new ObjectSearchEventHandler(this.OnObjectSearch);
            this.leftScale.PropertyChanged += this.propertyHdlr;
            this.rightScale.PropertyChanged += this.propertyHdlr;
            this.traces.PropertyChanged += this.propertyHdlr;
            this.cursors.PropertyChanged += this.propertyHdlr;
            this.leftScale.ObjectSearch += this.searchHdlr;
            this.rightScale.ObjectSearch += this.searchHdlr;
            this.traces.ObjectSearch += this.searchHdlr;
            this.cursors.ObjectSearch += this.searchHdlr;
			this.updateEventHandler = new EventPool.UpdateEventHandler(this.OnUpdate);
			Trend.update_pool.UpdateEvent += this.updateEventHandler;
        }
        /// <summary>
        /// On disposal, detaches OnUpdate from the static pool first, because the pool outlives
        /// every control and would otherwise keep holding a delegate to this one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.updateEventHandler != null)
                {
                    Trend.update_pool.UpdateEvent -= this.updateEventHandler;
                    this.updateEventHandler = null;
                }
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.Name = "Trend";
            this.Size = new System.Drawing.Size(312, 150);
        }
        /// <summary>
        /// Resets all trace data to the current paper width and bottom row; before the first layout
        /// paperRect is empty, so both are 0.
        /// </summary>
        public void Clear()
        {
            this.traces.ResetData(this.paperRect.Width, this.paperRect.Bottom);
        }
        [Category("Trend"), DefaultValue(true), Description("Gets or sets whether the Trend gets its ToolTip, Minimum and Maximum from the Source of it's primary trace")]
        public virtual bool UseSourceFormat 
        {
            get 
            {
                return this.useSourceFormat;
            }
            set 
            {
                // Turning it on applies the primary source's tool tip and limits at once; turning
                // it off keeps whatever values were last applied.
                if (this.useSourceFormat != value)
                {
                    this.useSourceFormat = value;
                    if (this.useSourceFormat)
                    {
                        this.SetFormat();
                    }
                    // Setters here follow one order: store the value, flag layout if it depends on
                    // it, queue the control through AddToQueue, then raise PropertyChanged.
                    this.AddToQueue(false);
                    this.OnPropertyChanged("UseSourceFormat");
                }
            }
        }
        [Category("Trend"), DefaultValue(false), Description("Whether the time lables are shown")]
        public virtual bool TimeLabelsEnabled
        {
            get
            {
                return this.timeLabelsEnabled;
            }
            set
            {
                if (this.timeLabelsEnabled != value)
                {
                    this.timeLabelsEnabled = value;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("TimeLabelsEnabled");
                }
            }
        }
        [Category("Control"), DefaultValue(BorderType.Raised), Description("Gets or Sets the type of the Control's Border")]
        public override BorderType BorderType 
        {
            get 
            {
                return base.BorderType;
            }
            set 
            {
                // Border changes alter the display rectangle, so only the layout flag is set; it
                // takes effect on the next Repaint, with no queue request here.
                base.BorderType = value;
                this.recalculateRequired = true;
            }
        }
        [Category("Control"), DefaultValue(0.1), Description("Gets or Sets the width of the Control's Border: 0 - 0.5 as proprtion of width of control, or >= 1 as a number of pixels")]
        public override double BorderWidth 
        {
            get 
            {
                return base.BorderWidth;
            }
            set 
            {
                base.BorderWidth = value;
                this.recalculateRequired = true;
            }
        }
        [Category("Trend"), DefaultValue(false), Description("Gets or sets whether the ScaleWidth property refers to pixels or a percentage of the control's total width")]
        public bool ScaleWidthIsPercent
        {
            get
            {
                return this.scaleWidthIsPercent;
            }
            set
            {
                if (this.scaleWidthIsPercent != value)
                {
                    // With percent on, ScaleWidth 30 on a 300-pixel display rectangle gives
                    // 90-pixel scales, plus one pixel each, in CalculateTrendRectangles.
                    this.scaleWidthIsPercent = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("ScaleWidthIsPercent");
                }
            }
        }
        [Category("Trend"), DefaultValue(30), Description("Gets or sets the width of Scale objects (in pixels or percent depending on the value of ScaleWidthIsPercent)")]
        public int ScaleWidth
        {
            get
            {
                return this.scaleWidth;
            }
            set
            {
                if (this.scaleWidth != value)
                {
                    this.scaleWidth = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("ScaleWidth");
                }
            }
        }
        [Category("Trend"), DefaultValue(5.0), Description("Gets or sets the number of Seconds between grid lines")]
        public double GridLineEvery
        {
            get
            {
                return this.gridLineEvery;
            }
            set
            {
                // Recalculate multiplies by 1000 and truncates, so the value must be at least
                // 0.001 s; a zero interval cannot go through the integer division in
                // RedrawTrendSegment.
                if (this.gridLineEvery != value)
                {
                    this.gridLineEvery = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("GridLineEvery");
                }
            }
        }
        [Category("Trend"), DefaultValue(1.0), Description("Gets or sets the number of Seconds between grid marks")]
        public double GridMarkEvery
        {
            get
            {
                return this.gridMarkEvery;
            }
            set
            {
                // Same 0.001 s lower limit as GridLineEvery, through gridMarkInterval.
                if (this.gridMarkEvery != value)
                {
                    this.gridMarkEvery = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("GridMarkEvery");
                }
            }
        }
        [Category("Trend"), DefaultValue(true), Description("Gets or sets whether Grid Marks are enabled")]
        public bool GridMarksEnabled
        {
            get
            {
                return this.gridMarksEnabled;
            }
            set
            {
                if (this.gridMarksEnabled != value)
                {
                    // Also changes layout: the mark strip is 10 pixels high when marks are on and
                    // 1 when off.
                    this.gridMarksEnabled = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("GridMarksEnabled");
                }
            }
        }
        [Category("Trend"), DefaultValue(true), Description("Gets or sets whether the Grid is enabled")]
        public bool GridEnabled
        {
            get
            {
                return this.gridEnabled;
            }
            set
            {
                if (this.gridEnabled != value)
                {
                    // Besides the vertical and horizontal grid lines, this gates the baseline and
                    // the grid marks, which RedrawTrendSegment draws only inside its grid block.
                    this.gridEnabled = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("GridEnabled");
                }
            }
        }
        [Category("Trend"), DefaultValue(10.0), Description("Gets or sets the number of seconds visible on the Trend")]
        public double Range
        {
            get
            {
                return this.range;
            }
            set
            {
                if (this.range != value)
                {
                    // Example: 10 s over a 238-pixel paper gives 10000 / 238 = 42.0, so 42 + 1 =
                    // 43 ms per column and an actual span of 10234 ms.
                    this.range = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("Range");
                }
            }
        }
        [Category("Trend"), DefaultValue(0.0), Description("Gets or sets the position of the baseline as proportion of the Trend (0..1)")]
        public double BaselinePosition
        {
            get
            {
                return this.baselinePosition;
            }
            set
            {
                if (this.baselinePosition != value)
                {
                    // The baseline row is paperRect.Bottom minus Height times this value; 0.25 on
                    // a 100-pixel paper puts it 25 rows up.
                    this.baselinePosition = value;
                    this.recalculateRequired = true;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("BaselinePosition");
                }
            }
        }
        [Category("Trend"), DefaultValue(false), Description("Gets or sets whether the display is frozen or scrolling")]
        public bool Freeze
        {
            get
            {
                return this.freeze;
            }
            set
            {
                if (this.freeze != value)
                {
                    // Unfreezing restarts the column count from now, so OnUpdate does not scroll
                    // the whole frozen interval in one step; while frozen, OnUpdate returns before
                    // touching the ring.
                    this.freeze = value;
                    if (!this.freeze)
                    {
                        this.previousUpdateTime = Trend.Now();
                    }
                    this.AddToQueue(false);
                    this.OnPropertyChanged("Freeze");
                }
            }
        }
        [Category("Trend"), Description("Gets or sets the color of the Grid")]
        public System.Drawing.Color GridColor
        {
            get
            {
                return this.gridColor;
            }
            set
            {
                if (this.gridColor != value)
                {
                    this.gridColor = value;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("GridColor");
                }
            }
        }
        /// <summary>
        /// Designer convention: the color is written only when it differs from the constructor
        /// default.
        /// </summary>
        private bool ShouldSerializeGridColor()
        {
            return this.GridColor != System.Drawing.Color.SteelBlue;
        }
        /// <summary>
        /// Writes the field directly, bypassing the setter, so no PropertyChanged is raised and
        /// nothing is queued.
        /// </summary>
        public void ResetGridColor()
        {
            this.gridColor = System.Drawing.Color.SteelBlue;
        }
        [Category("Trend"), Description("Gets or sets the color of the Grid Marks")]
        public System.Drawing.Color GridMarkColor
        {
            get
            {
                return this.gridMarkColor;
            }
            set
            {
                if (this.gridMarkColor != value)
                {
                    this.gridMarkColor = value;
                    this.AddToQueue(false);
                    this.OnPropertyChanged("GridMarkColor");
                }
            }
        }
        private bool ShouldSerializeGridMarkColor()
        {
            return this.GridMarkColor != System.Drawing.Color.LightSteelBlue;
        }
        /// <summary>
        /// Like ResetGridColor, bypasses the setter.
        /// </summary>
        public void ResetGridMarkColor()
        {
            this.gridMarkColor = System.Drawing.Color.LightSteelBlue;
        }
        [Category("Trend"), Description("Gets the Left hand Scale object"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Scale LeftScale
        {
            get
            {
                return this.leftScale;
            }
        }
        /// <summary>
        /// Always true, so the designer writes the scale's contents even when they are unchanged.
        /// </summary>
        private bool ShouldSerializeLeftScale()
        {
            return true;
        }
        /// <summary>
        /// Replaces the scale with a fresh one built as in the constructor and hooks this control's
        /// handlers to it; no layout flag is set here.
        /// </summary>
        public void ResetLeftScale()
        {
            this.leftScale = new Scale(1);
            this.leftScale.PropertyChanged += this.propertyHdlr;
            this.leftScale.ObjectSearch += this.searchHdlr;
        }
        [Category("Trend"), Description("Gets the Right hand Scale object"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Scale RightScale
        {
            get
            {
                return this.rightScale;
            }
        }
        private bool ShouldSerializeRightScale()
        {
            return true;
        }
        public void  ResetRightScale()
        {
            this.rightScale = new Scale(0, ScaleMarkPositions.Right, ScaleMarkPositions.Right);
            this.rightScale.PropertyChanged += this.propertyHdlr;
            this.rightScale.ObjectSearch += this.searchHdlr;
        }
        [Category("Trend"), Description("Gets or sets the Collection of Trace objects"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public TraceCollection Traces
        {
            get
            {
                return this.traces;
            }
            set
            {
                // Moves both handlers from the old collection to the new one; null is accepted and
                // leaves the control unsubscribed. No layout or queue request is made.
                if (this.traces != null)
                {
                    this.traces.PropertyChanged -= this.propertyHdlr;
					this.traces.ObjectSearch -= searchHdlr;
                }
                this.traces = value;
                if (this.traces != null)
                {
					this.traces.PropertyChanged += this.propertyHdlr;
					this.traces.ObjectSearch += searchHdlr;
                }
                this.OnPropertyChanged("Traces");
            }
        }
        /// <summary>
        /// Written only when the collection reports a non-default state.
        /// </summary>
        private bool ShouldSerializeTraces()
        {
            return !this.traces.IsDefaultState();
        }
        /// <summary>
        /// Goes through the Traces setter so the handlers move to the new collection.
        /// </summary>
        public void ResetTraces()
        {
            this.Traces = new TraceCollection(true);
        }
        [Category("Trend"), Description("Gets or sets the Collection of Cursor objects"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CursorCollection Cursors
        {
            get
            {
                return this.cursors;
            }
            set
            {
                if (this.cursors != null)
                {
                    this.cursors.PropertyChanged -= this.propertyHdlr;
					this.cursors.ObjectSearch -= searchHdlr;
                }
                this.cursors = value;
                if (this.cursors != null)
                {
					this.cursors.PropertyChanged += this.propertyHdlr;
					this.cursors.ObjectSearch += searchHdlr;
                }
                this.OnPropertyChanged("Cursors");
            }
        }
        /// <summary>
        /// Written only when there is at least one cursor.
        /// </summary>
        private bool ShouldSerializeCursors()
        {
            return this.cursors.Count > 0;
        }
        public void ResetCursors()
        {
            this.Cursors = new CursorCollection();
        }
        [Category("Trend"), DefaultValue(0), Description("Gets or sets the zero-based index of the Trace that can be updated by dragging. Specify -1 to Disable input")]
        public int EnabledTrace
        {
            get
            {
                return this.enabledTrace;
            }
            set
            {
                // Nothing is queued, since this only changes which trace the mouse writes.
                if (this.enabledTrace != value)
                {
                    this.enabledTrace = value;
                    this.OnPropertyChanged("EnabledTrace");
                }
            }
        }
        /// <summary>
        /// Paints under the instance lock shared with OnUpdate. A pending resize or layout change
        /// forces Recalculate and the full path: scales, then the whole scroll area. Otherwise only
        /// the scroll area is drawn, limited to scrollRgn unless redrawAll is set. A cursor drag
        /// recorded since the last paint is applied first, so the area it left joins redrawRgn
        /// before drawing.
        /// </summary>
        public override void Repaint(bool FullRedraw, System.Drawing.Graphics g)
        {
            this.CalculateDisplayRectangle();
            base.Repaint(FullRedraw, g);
            lock (this)
            {
                System.Drawing.Region cursorRgn;
                base.SetDisplayRegion(g);
                // A size change reported by the base class is turned into a layout pass here.
                if (this.resized)
                {
                    this.recalculateRequired = true;
                    this.resized = false;
                }
                if (this.cursorMoved)
                {
                    this.scrollRgn.Dispose();
                    this.scrollRgn = this.cursors.MoveCursor(this.capturedCursorIndex, g, this.newXPos, this.scrollRect, this.timePerPixel, this.actualRange, out cursorRgn);
                    this.doneRecalculate = true;
                    this.redrawRgn.Union(cursorRgn);
                    cursorRgn.Dispose();
                    this.drawCursors = true;
                    this.redrawNeeded = true;
                    this.redrawAll = true;
                    this.cursorMoved = false;
                }
                System.Drawing.Region region = new System.Drawing.Region(this.DisplayRectangle);
                // Full path, taken for FullRedraw requests and after any layout change.
                if (FullRedraw || this.recalculateRequired)
                {
                    if (this.recalculateRequired)
                    {
                        this.Recalculate(g);
                    }
                    // The background fill runs only when the layout changed without a FullRedraw
                    // request.
                    if (!FullRedraw)
                    {
                        g.FillRectangle(this.backBrush, this.DisplayRectangle);
                    }
                    this.DrawScales(g);
                    this.drawCursors = true;
                    g.IntersectClip(region);
                    // Clearing it skips DrawScrollRegion's redrawRgn fill, which the full path
                    // does not need since it redraws the whole scroll area.
                    this.redrawNeeded = false;
                    this.DrawScrollRegion(g, false, g.Clip);
                }
                else
                {
                    // Partial path: unless redrawAll is set, drawing is clipped to scrollRgn,
                    // which is first extended once with the cursor text regions after a layout or
                    // cursor move.
                    if (!this.redrawAll)
                    {
                        if (this.doneRecalculate)
                        {
                            this.scrollRgn = this.cursors.CombineTextRegions(this.scrollRgn);
                            this.doneRecalculate = false;
                        }
                        region.Intersect(this.scrollRgn);
                    }
                    g.IntersectClip(region);
                    this.DrawScrollRegion(g, true, g.Clip);
                }
                // Per-paint flags are reset so the next paint starts from a clean state.
                this.scrollAmount = 0;
                this.redrawNeeded = false;
                this.redrawAll = false;
                this.redrawRgn.MakeEmpty();
                region.Dispose();
            }
        }
        /// <summary>
        /// Lays out the rectangles, has the cursors rebuild scrollRgn for the new geometry, and
        /// derives the trace clip, the grid intervals in milliseconds and the vertical mapping. It
        /// sets doneRecalculate so the next partial paint adds the cursor text regions to the new
        /// scrollRgn.
        /// </summary>
        private void Recalculate(System.Drawing.Graphics g)
        {
            this.CalculateTrendRectangles();
            this.scrollRgn.Dispose();
            this.scrollRgn = this.cursors.Recalculate(g, this.scrollRect, this.actualRange, this.timePerPixel);
            System.Drawing.Rectangle paperR = this.paperRect;
            // One extra row so the paperRect.Bottom row, where a zero baseline lies, falls inside
            // the trace clip.
            paperR.Height += 1;
            this.traceRgn.Dispose();
            this.traceRgn = new System.Drawing.Region(paperR);
            this.gridLineInterval = (int)(this.gridLineEvery * 1000);
            this.gridMarkInterval = (int)(this.gridMarkEvery * 1000);
            this.yPointOffset = this.paperRect.Bottom;
            this.yPointScale = this.paperRect.Height - VERY_SMALL_DOUBLE;
            this.recalculateRequired = false;
            this.doneRecalculate = true;
        }
        /// <summary>
        /// Derives paperRect from the display rectangle: scale strips or 5-pixel margins at the
        /// sides, 5 pixels on top, room above for half a text line or a 13-pixel cursor label, and
        /// below for the larger of half a text line and cursor label plus mark strip. Example with
        /// 30-pixel scales on a 300 by 140 display, 13-pixel font, marks on, no cursors or labels:
        /// width 300 - 31 - 31 = 238, height 140 - 10 - 6 - 10 = 114.
        /// </summary>
        private void CalculateTrendRectangles()
        {
            System.Drawing.Rectangle oldRect = this.paperRect;
            int scaleW; 
            int textH = 0;
            int cursorH = 0;
            int markH = 1;
            this.paperRect = this.DisplayRectangle;
            // Integer arithmetic multiplies before dividing by 100, so 30 percent of 301 gives 90.
            scaleW = this.scaleWidthIsPercent ? this.DisplayRectangle.Width * this.scaleWidth / 100 : this.scaleWidth;
            this.leftScaleWidth = this.leftScale.Enabled ? scaleW + 1 : Trend.BORDER_WIDTH;
            this.rightScaleWidth = this.rightScale.Enabled ? scaleW + 1 : Trend.BORDER_WIDTH;
            this.paperRect.X += this.leftScaleWidth;
            this.paperRect.Width -= this.leftScaleWidth + this.rightScaleWidth;
            this.paperRect.Y += Trend.BORDER_WIDTH;
            this.paperRect.Height -= Trend.GRID_MARK_WIDTH;
            // Half the font height is reserved both above and below the paper.
            textH = System.Math.Abs((int)(this.Font.GetHeight() / 2));
            if (this.cursors.CursorVisible())
            {
                cursorH = 13;
            }
            if (this.gridMarksEnabled)
            {
                markH = Trend.GRID_MARK_WIDTH;
            }
            if (this.timeLabelsEnabled)
            {
                markH += 8;
            }
            int aboveH = System.Math.Max(textH, cursorH);
            this.paperRect.Y += aboveH;
            this.paperRect.Height -= aboveH + System.Math.Max(textH, cursorH + markH);
            this.scrollRect = this.paperRect;
            this.scrollRect.Height += markH;
            this.timePerPixel = (int)(this.range * 1000 / this.paperRect.Width) + 1;
            this.actualRange = this.timePerPixel * this.paperRect.Width;
            // A changed paper size changes the column count and row mapping, so stored trace data
            // is reset; an unchanged layout keeps it.
            if (!oldRect.Equals(this.paperRect))
            {
                this.traces.ResetData(this.paperRect.Width, this.paperRect.Bottom);
            }
        }
        /// <summary>
        /// Draws each enabled scale in a strip level with the paper vertically; the left strip
        /// starts one pixel left of the display rectangle and the right strip starts at the paper's
        /// right edge.
        /// </summary>
        private void DrawScales(System.Drawing.Graphics g)
        {
            System.Drawing.Rectangle sR = new System.Drawing.Rectangle();
            sR.Y = this.paperRect.Y;
            sR.Height = this.paperRect.Height;
            if (this.leftScale.Enabled)
            {
                sR.X = this.DisplayRectangle.X - 1;
                sR.Width = this.leftScaleWidth;
                this.leftScale.Draw(g, sR, ScaleOrientations.Vertical, this.Font, 0);
            }
            if (this.rightScale.Enabled)
            {
                sR.X = this.paperRect.Right;
                sR.Width = this.rightScaleWidth;
                this.rightScale.Draw(g, sR, ScaleOrientations.Vertical, this.Font, 0);
            }
        }
        /// <summary>
        /// Clears redrawRgn if needed, redraws the trend segment only when the clip still meets
        /// scrollRgn, and draws the cursors in every case. Both go into a client-sized bitmap
        /// copied with one DrawImage; a new Bitmap starts fully transparent, so pixels not drawn
        /// leave the screen as it was.
        /// </summary>
        private void DrawScrollRegion(System.Drawing.Graphics g, bool Scroll, System.Drawing.Region DrawRegion)
        {
            if (this.redrawNeeded)
            {
                g.Clip = DrawRegion;
                g.IntersectClip(this.redrawRgn);
                if (!g.IsClipEmpty)
                {
                    g.FillRectangle(this.backBrush, this.ClientRectangle);
                }
            }
            g.IntersectClip(this.scrollRgn);
            Bitmap scrollBit = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
            Graphics scrollg = Graphics.FromImage(scrollBit);
            if (!g.IsClipEmpty)
            {
                this.RedrawTrendSegment(scrollg, this.scrollRect, DrawRegion);
            }
            // Both surfaces are clipped to DrawRegion for the cursors and the final copy, no
            // longer to scrollRgn.
            g.Clip = DrawRegion;
            scrollg.Clip = DrawRegion;
            this.cursors.Draw(scrollg, this.drawCursors, this.scrollRect.Right, this.traces, this.valueIndex, this.backBrush);
            scrollg.Dispose();
            g.DrawImage(scrollBit, 0, 0);
            scrollBit.Dispose();
        }
        private void ScrollTrend(System.Drawing.Graphics g, System.Drawing.Region DrawRegion)
        {
            if (this.scrollAmount > 0)
            {
                Bitmap scrollBit = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
                Graphics scrollg = Graphics.FromImage(scrollBit);
                this.RedrawTrendSegment(scrollg, this.scrollRect, DrawRegion);
                scrollg.Dispose();
                g.DrawImage(scrollBit, 0, 0);
                scrollBit.Dispose();
            }
            else
            {
                this.RedrawTrendSegment(g, this.scrollRect, DrawRegion);
            }
        }
        /// <summary>
        /// Repaints one horizontal segment of the scroll area: background, vertical grid lines with
        /// optional time labels, horizontal lines at major scale values, baseline, grid marks and
        /// finally the traces. Columns are measured back from scrollRect.Right, so a grid time t
        /// lands (previousUpdateTime - t) / timePerPixel columns left of the right edge.
        /// </summary>
        private void RedrawTrendSegment(System.Drawing.Graphics g, System.Drawing.Rectangle Segment, System.Drawing.Region DrawRegion)
        {
            System.Drawing.Pen baselinePen = new System.Drawing.Pen(this.leftScale.Color, 1);
            System.Drawing.Brush brush = new System.Drawing.SolidBrush(this.leftScale.Color);
            int xIndex;
            int traceCount;
            int yPos;
            yPos = this.paperRect.Bottom - (int)(this.paperRect.Height * this.baselinePosition);
            // Columns between the segment's right edge and the paper's; a segment reaching the
            // paper's right edge gives -1, clamped to 0.
            xIndex = this.paperRect.Right - Segment.Right - 1;
            if (xIndex < 0)
            {
                xIndex = 0;
            }
            // Two spare columns, but never more than the paper has left of xIndex.
            traceCount = Segment.Width + 2;
            if ((xIndex + traceCount) > this.paperRect.Width)
            {
                traceCount = this.paperRect.Width - xIndex;
            }
            // Ring slot of the segment's newest column, wrapped back into range: valueIndex 3 with
            // xIndex 5 gives -2, then 1998.
            int startPos = (int)(this.valueIndex - xIndex);
            if (startPos < 0)
            {
                startPos += Trend.MAX_DATA_VALUES;
            }
            long currentTime = this.time[startPos];
            g.FillRectangle(this.backBrush, Segment);
            if (this.gridEnabled)
            {
                Pen gridPen = new Pen(this.gridColor, 1);
                int xSpot;
                double currentGridLine;
                Scale yScale = null;
                // Latest grid time at or before the segment's newest stamp; the long division
                // already rounds down for positive stamps, so Floor leaves it unchanged.
                currentGridLine = Math.Floor((double)(currentTime / this.gridLineInterval));
                currentGridLine *= this.gridLineInterval;
                // Example: previousUpdateTime 1000000, 5000 ms lines and 43 ms columns put the
                // line at 1000000 on the right edge and the one at 995000 at 5000 / 43 = 116
                // columns left of it.
                xSpot = this.scrollRect.Right - (int)((this.previousUpdateTime - currentGridLine) / this.timePerPixel);
                while (xSpot >= Segment.X)
                {
                    // A line left of the segment ends the loop; lines at or right of its right
                    // edge are skipped while the walk continues.
                    if (xSpot < Segment.Right)
                    {
                        g.DrawLine(gridPen, xSpot, this.paperRect.Bottom, xSpot, this.paperRect.Top);
                        if (this.timeLabelsEnabled)
                        {
                            // A label is drawn only if a time string as wide as the current one
                            // fits before the right edge. Its time is the wall clock now, less the
                            // column offset times timePerPixel, not the stored stamp.
                            if (xSpot < (this.scrollRect.Right - g.MeasureString(System.DateTime.Now.ToLongTimeString(), this.Font).Width))
                            {
                                System.DateTime lab = System.DateTime.Now - new System.TimeSpan(0, 0, 0, 0, (this.scrollRect.Right - xSpot) * this.timePerPixel);
                                g.DrawString(lab.ToLongTimeString(), this.Font, brush, xSpot, yPos + (this.baselinePosition == 0 ? 7 : 4));                                
                            }
                        }
                    }
                    currentGridLine -= this.gridLineInterval;
                    xSpot = this.scrollRect.Right - (int)((this.previousUpdateTime - currentGridLine) / this.timePerPixel);
                }
                // Horizontal lines follow the left scale if enabled, otherwise the right; with
                // neither, none are drawn.
                if (this.leftScale.Enabled)
                {
                    yScale = this.leftScale;
                }
                else if (this.rightScale.Enabled)
                {
                    yScale = this.rightScale;
                }
                if (yScale != null)
                {
                    double range = (yScale.Maximum - yScale.Minimum);
                    // A zero span draws no horizontal lines, which keeps frac from dividing by
                    // zero.
                    if (range != 0)
                    {
                        // Walks upward in minor steps from the first major value at or below
                        // Minimum; loop counts minor steps down, and a line is drawn only when it
                        // is 0 at or above MajorMarksStart. With Minimum 0, Maximum 10, start 0,
                        // repeat 2 and 4 divisions, steps are 0.5 and lines fall at 0, 2, 4, 6, 8
                        // and 10. MajorMarksRepeat must be positive, or the walks do not end.
                        double minorInc = yScale.MajorMarksRepeat / yScale.MinorMarksDivisions;
                        double startVal = yScale.MajorMarksStart;
                        while (startVal > yScale.Minimum)
                        {
                            startVal -= yScale.MajorMarksRepeat;
                        }
                        int loop = 0;
                        int yPos1; 
                        while (startVal <= yScale.Maximum)
                        {
                            double frac = (startVal - yScale.Minimum) / range;
                            yPos1 = (int)((this.paperRect.Bottom - (this.paperRect.Height * frac)));
                            if (startVal >= (yScale.MajorMarksStart - VERY_SMALL_DOUBLE) && loop == 0)
                            {
                                // Rows at or below the segment's bottom are skipped.
                                if (yPos1 < Segment.Bottom)
                                {
                                    g.DrawLine(gridPen, Segment.Left, yPos1, Segment.Right, yPos1);
                                }
                                loop = yScale.MinorMarksDivisions;
                            }
                            else
                            {
                                if (loop == 0)
                                {
                                    loop = yScale.MinorMarksDivisions;
                                }
                            }
                            startVal += minorInc;
                            loop--;
                        }
                    }
                }
                // Baseline in the left scale's color across the whole segment, at the row derived
                // from BaselinePosition.
                g.DrawLine(baselinePen, Segment.X, yPos, Segment.Right, yPos);
                if (this.gridMarksEnabled)
                {
                    Pen markPen = new Pen(this.gridMarkColor, 1);
                    // Grid marks use the same backward walk as the grid lines, at
                    // gridMarkInterval.
                    currentGridLine = Math.Floor((double)(currentTime / this.gridMarkInterval));
                    currentGridLine *= this.gridMarkInterval;
                    xSpot = this.scrollRect.Right - (int)((this.previousUpdateTime - currentGridLine) / this.timePerPixel);
                    while (xSpot >= Segment.X)
                    {
                        if (xSpot < Segment.Right)
                        {
                            // With the baseline at the bottom, marks hang below it, 8 pixels or 6
                            // when time labels need the space; elsewhere they cross it 4 pixels
                            // each way.
                            if (this.baselinePosition == 0)
                            {
                                g.DrawLine(markPen, xSpot, yPos + (this.timeLabelsEnabled ? 6 : 8), xSpot, yPos);
                            }
                            else
                            {
                                g.DrawLine(markPen, xSpot, yPos + 4, xSpot, yPos - 4);
                            }
                        }
                        currentGridLine -= this.gridMarkInterval;
                        xSpot = this.scrollRect.Right - (int)((this.previousUpdateTime - currentGridLine) / this.timePerPixel);
                    }
                    markPen.Dispose();
                }
                gridPen.Dispose();
            }
            baselinePen.Dispose();
            brush.Dispose();
            // Traces are clipped to the paper plus its bottom row and drawn from ring slot
            // startPos, xIndex columns in from the right, for traceCount columns.
            g.Clip = DrawRegion;
            g.IntersectClip(this.traceRgn);
            this.traces.Draw(g, startPos, xIndex, traceCount, this.paperRect.Right);
        }
        /// <summary>
        /// With UseSourceFormat on and at least one trace, takes the tool tip from the first
        /// trace's source, empty if it has none, and the left scale's limits when that source is
        /// numeric. The right scale copies those limits while there is a single trace; with a
        /// second trace whose source is numeric, it takes that source's limits instead, even when
        /// the first source is no info channel.
        /// </summary>
        private void SetFormat()
        {
            if (this.useSourceFormat && this.traces.Count > 0)
            {
                IInfoChannel chan = this.traces[0].SourceChannel as IInfoChannel;
                if (chan != null)
                {
                    if (chan.ToolTip != null)
                    {
                        this.ToolTipText = chan.ToolTip;
                    }
                    else
                    {
                        this.ToolTipText = "";
                    }
                    CyveDex.Channels.INumericChannel nc = chan as CyveDex.Channels.INumericChannel;
                    if (nc != null)
                    {
                        this.leftScale.Minimum = nc.Minimum;
                        this.leftScale.Maximum = nc.Maximum;
                        if (this.traces.Count < 2)
                        {
                            this.rightScale.Minimum = nc.Minimum;
                            this.rightScale.Maximum = nc.Maximum;
                        }
                    }
                }
                // Override with Second Trace's properties
                if (this.traces.Count > 1)
                {
                    CyveDex.Channels.INumericChannel nc = this.traces[1].SourceChannel as CyveDex.Channels.INumericChannel;
                    if (nc != null)
                    {
                        this.rightScale.Minimum = nc.Minimum;
                        this.rightScale.Maximum = nc.Maximum;
                    }
                }
            }
        }
        /// <summary>
        /// Milliseconds of the Stopwatch clock, the time base of all scroll timing
        /// </summary>
        private static long Now()
        {
            // Ticks divided by ticks per millisecond: a Frequency of 10000000 gives a divisor of
            // 10000.
            return System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000);
        }
        /// <summary>
        /// Called through the shared pool. Under the instance lock, and only when not frozen and
        /// more than one column's time has passed, it snaps the time to a column boundary, counts
        /// whole columns since previousUpdateTime, stamps the ring, moves valueIndex on and lets
        /// the traces shift their data, then queues the control.
        /// </summary>
        private void OnUpdate()
        {
            lock (this)
            {
                long currentTime = Trend.Now();
                if (this.freeze)
                {
                    return;
                }
                // Strictly greater: exactly one column's time since the last step does not yet
                // count.
                bool doUpdate = ((currentTime - this.previousUpdateTime) > this.timePerPixel);
                if (doUpdate)
                {
                    // Example with 34 ms columns: previousUpdateTime 999974 and now 1000050 round
                    // to 1000042, giving (1000042 - 999974) / 34 = 2 columns. When
                    // previousUpdateTime is off a boundary, as after construction or unfreezing,
                    // the count can be 0: the index stays, but previousUpdateTime snaps to the
                    // boundary.
                    currentTime /= this.timePerPixel;
                    currentTime *= this.timePerPixel;
                    long pixelSteps = (currentTime - this.previousUpdateTime) / this.timePerPixel;
                    // Clamped so the ring index never moves backwards.
                    if (pixelSteps < 0)
                    {
                        pixelSteps = 0;
                    }
                    this.scrollAmount += pixelSteps;
                    int stampIndex = (int)((this.valueIndex + 1) % Trend.MAX_DATA_VALUES);
                    // The skipped columns get the current stamp. When the gap is as wide as the
                    // paper, only the newest slot is written, because the whole view is replaced.
                    if (pixelSteps > 1 && pixelSteps < this.paperRect.Width)
                    {
                        for (long loop = 1; loop < pixelSteps; loop++)
                        {
                            this.time[stampIndex] = currentTime;
                            stampIndex = (stampIndex + 1) % Trend.MAX_DATA_VALUES;
                        }
                    }
                    else if (pixelSteps > 1)
                    {
                        stampIndex = (int)((this.valueIndex + pixelSteps) % Trend.MAX_DATA_VALUES);
                    }
                    this.time[stampIndex] = currentTime;
                    long previousIndex = this.valueIndex;
                    // The ring index advances by the number of columns scrolled, wrapping at its size.
                    this.valueIndex = ((this.valueIndex + pixelSteps) % Trend.MAX_DATA_VALUES);
                    this.previousUpdateTime = currentTime;
                    // Traces receive the index from before the step, the column count, the paper
                    // width and the mapping set by Recalculate.
                    this.traces.UpdateValues(previousIndex, this.yPointOffset, this.yPointScale, pixelSteps, this.paperRect.Width, this.leftScale, this.rightScale);
                }
                if (doUpdate)
                {
                    this.AddToQueue(false);
                }
            }
        }
        /// <summary>
        /// A left press on a cursor starts a cursor drag. Otherwise, with a valid EnabledTrace, a
        /// press inside either scale strip, strictly between scrollRect and the display edge and
        /// strictly within scrollRect's height, sets that trace from the pointer height and starts
        /// a value drag. Both capture the mouse so later moves and the release come here.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.capturedCursorIndex = this.cursors.PointInCursorRect(e.X, e.Y);
                if (this.capturedCursorIndex >= 0)
                {
                    this.Capture = true;
                }
                else if (this.enabledTrace >= 0 && this.enabledTrace < this.traces.Count)
                {
                    double val;
                    if ((e.X > this.scrollRect.Right && e.X < this.DisplayRectangle.Right) ||
                        (e.X < this.scrollRect.Left && e.X > this.DisplayRectangle.Left))
                    {
                        if (e.Y > this.scrollRect.Top && e.Y < this.scrollRect.Bottom)
                        {
                            this.traceGotMouse = true;
                            // The fraction counts up from the paper bottom. For example, a click
                            // 25 pixels below the top of a 100-pixel paper gives 0.75. A click
                            // beside the grid marks below the paper is clamped to 0, as in a drag.
                            val = this.FractionAt(e.Y);
                            this.traces[this.enabledTrace].SetValueFromFraction(val, this.leftScale, this.rightScale);
                            this.Capture = true;
                        }
                    }
                }
            }
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Fraction of the paper height that pointer row Y lies above the paper bottom. A drag may
        /// leave the paper and a press may lie beside the marks below it, so it is clamped to 0..1.
        /// </summary>
        private double FractionAt(int Y)
        {
            double val = 1 - (double)(Y - this.paperRect.Top) / this.paperRect.Height;
            if (val > 1)
            {
                val = 1;
            }
            else if (val < 0)
            {
                val = 0;
            }
            return val;
        }
        /// <summary>
        /// Cursor drags are only recorded and queued, and Repaint applies them under its lock.
        /// Value drags write the trace at once with no bounds check on the pointer, since
        /// FractionAt clamps.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (Capture)
            {
                if (this.capturedCursorIndex >= 0)
                {
                    this.newXPos = e.X;
                    this.cursorMoved = true;
                    this.redrawAll = true;
                    this.AddToQueue(false);
                }
                else if (this.traceGotMouse)
                {
                    // Nothing is queued here; if the trace reports the Value change,
                    // OnChildPropertyChanged queues the repaint.
                    double val = this.FractionAt(e.Y);
                    this.traces[this.enabledTrace].SetValueFromFraction(val, this.leftScale, this.rightScale);
                }
            }
            base.OnMouseMove(e);
        }
        /// <summary>
        /// Ends either drag and releases capture. A released value drag with AutoReturn set puts
        /// the trace back to its DefaultValue; the index is checked again because EnabledTrace or
        /// Traces may have changed during the drag.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if (Capture)
            {
                if (this.capturedCursorIndex >= 0)
                {
                    this.capturedCursorIndex = -1;
                }
                if (this.traceGotMouse)
                {
                    this.traceGotMouse = false;
                    if (this.enabledTrace >= 0 && this.enabledTrace < this.traces.Count)
                    {
                        Trace trace = this.traces[this.enabledTrace];
                        if (trace.AutoReturn)
                        {
                            trace.Value = new CyveDex.Values.Double(trace.DefaultValue);
                        }
                    }
                }
                Capture = false;
            }
            base.OnMouseUp(e);
        }
        /// <summary>
        /// Sorts child changes: a new SourceChannel re-applies the source format, a Value change
        /// only needs drawing, and any other property forces a layout pass. Every change queues the
        /// control.
        /// </summary>
        protected override void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SourceChannel")
            {
                this.SetFormat();
            }
            else if (e.PropertyName != "Value")
            {
                this.recalculateRequired = true;
            }
            this.AddToQueue(false);
        }
        /// <summary>
        /// Forwards to each child that exists; Disconnect mirrors it in the same order.
        /// </summary>
        public override void Connect()
        {
            if (this.traces != null)
            {
                this.traces.Connect();
            }
            if (this.cursors != null)
            {
                this.cursors.Connect();
            }
            if (this.leftScale != null)
            {
                this.leftScale.Connect();
            }
            if (this.rightScale != null)
            {
                this.rightScale.Connect();
            }        
        }
        public override void Disconnect()
        {
            if (this.traces != null)
            {
                this.traces.Disconnect();
            }
            if (this.cursors != null)
            {
                this.cursors.Disconnect();
            }
            if (this.leftScale != null)
            {
                this.leftScale.Disconnect();
            }
            if (this.rightScale != null)
            {
                this.rightScale.Disconnect();
            }
        }
    }
}
