/*
 * Paints a panel as a rounded card with a stacked drop shadow whose depth follows an elevation
 * number. When Clickable is on, mouse enter and leave set a hover flag and start a 16 ms timer.
 * That timer walks _currentElevation between the resting and hover elevations, repainting on each
 * step. OnPaint draws the shadow from that shared value, then the background and, while hovered, a
 * hover tint. Colors, corner radius and duration come from MaterialConfiguration with fixed
 * fallbacks; shadows and the tint need a configuration with their switch on.
 */
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Controls;

/// <summary>
/// Material Design Card control with elevation, rounded corners, and hover states
/// </summary>
public class MaterialCard : Panel
{
    /// <summary>
    /// Optional; while it is null the card has no shadow or hover tint, and it uses default colors.
    /// </summary>
    private MaterialConfiguration? _materialConfig;
    private MaterialElevation _elevation = MaterialElevation.Level1;
    private MaterialElevation _hoverElevation = MaterialElevation.Level2;
    private bool _isHovered;
    private bool _clickable;
    private System.Windows.Forms.Timer? _animationTimer;
    /// <summary>
    /// The animated elevation, in the same units as the enum cast to a number; the shadow is drawn
    /// from this value rather than from _elevation.
    /// </summary>
    private float _currentElevation = 1f;

    [Category("Material Design")]
    [Description("The elevation of the card at rest")]
    public MaterialElevation Elevation
    {
        get => _elevation;
        set
        {
            if (_elevation != value)
            {
                _elevation = value;
                // Setting the resting elevation moves the animated value to it at once, with no
                // animation.
                _currentElevation = (int)_elevation;
                Invalidate();
            }
        }
    }

    [Category("Material Design")]
    [Description("The elevation of the card when hovered (if clickable)")]
    public MaterialElevation HoverElevation
    {
        get => _hoverElevation;
        set
        {
            if (_hoverElevation != value)
            {
                _hoverElevation = value;
                // Only the target changes here; the shadow moves when the next hover animation
                // runs.
                Invalidate();
            }
        }
    }

    [Category("Material Design")]
    [Description("Whether the card responds to hover/click interactions")]
    public bool Clickable
    {
        get => _clickable;
        set
        {
            if (_clickable != value)
            {
                _clickable = value;
                // OnPaint also checks _clickable, so turning it off hides the hover tint even if
                // the hover flag is still set.
                Cursor = _clickable ? Cursors.Hand : Cursors.Default;
                Invalidate();
            }
        }
    }

    [Category("Material Design")]
    [Description("The Material configuration for this card")]
    public MaterialConfiguration? MaterialConfig
    {
        get => _materialConfig;
        set
        {
            _materialConfig = value;
            Invalidate();
        }
    }

    public MaterialCard()
    {
        // UserPaint with AllPaintingInWmPaint and double buffering lets OnPaint draw the whole
        // card off-screen; ResizeRedraw repaints it on every size change.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | 
                ControlStyles.DoubleBuffer | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
        
        BackColor = Color.Transparent;
        // Padding of 16 keeps docked child controls 16 px inside the card edges.
        Padding = new Padding(16); // Standard Material Design padding
        // Starts the animated value at the default resting elevation.
        _currentElevation = (int)_elevation;
        
        InitializeAnimation();
    }

    private void InitializeAnimation()
    {
        _animationTimer = new System.Windows.Forms.Timer { Interval = 16 };
        _animationTimer.Tick += AnimationTimer_Tick;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        // A card that is not clickable ignores hover entirely.
        if (_clickable)
        {
            _isHovered = true;
            StartElevationAnimation();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_clickable)
        {
            _isHovered = false;
            StartElevationAnimation();
        }
    }

    private void StartElevationAnimation()
    {
        if (!_animationTimer!.Enabled)
            _animationTimer.Start();
    }

    /// <summary>
    /// The step is the full gap between the hover and resting elevations divided by duration/16, so
    /// a change of any size takes about the same number of ticks. Example: resting 1, hover 2 and
    /// the 200 ms fallback give 1/12.5 = 0.08 per tick, about 13 ticks.
    /// </summary>
    private void AnimationTimer_Tick(object? sender, EventArgs e)
    {
        // The timer stops if Clickable was turned off during an animation.
        if (!_clickable)
        {
            _animationTimer!.Stop();
            return;
        }

        var targetElevation = _isHovered ? (float)_hoverElevation : (float)_elevation;
        var duration = _materialConfig?.Motion.DurationShort4 ?? 200; // ~200ms for elevation changes
        var step = Math.Abs((float)_hoverElevation - (float)_elevation) / (duration / 16f);

        // Within 0.1 the value snaps to the target and the timer stops; otherwise the clamp keeps
        // it from overshooting. When both elevations are equal the step is 0, but so is the gap,
        // so it snaps at once.
        if (Math.Abs(_currentElevation - targetElevation) > 0.1f)
        {
            _currentElevation += _currentElevation < targetElevation ? step : -step;
            // The animated value stays within the range between the resting and hover elevations,
            // whichever of the two is higher.
            var lowest = Math.Min((float)_elevation, (float)_hoverElevation);
            var highest = Math.Max((float)_elevation, (float)_hoverElevation);
            _currentElevation = Math.Max(lowest, Math.Min(highest, _currentElevation));
            Invalidate();
        }
        else
        {
            _currentElevation = targetElevation;
            _animationTimer!.Stop();
        }
    }

    /// <summary>
    /// Draws the shadow first (only with a configuration whose EnableElevation is on), then the
    /// background over it, then the hover tint.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.CompositingQuality = CompositingQuality.HighQuality;

        var rect = new Rectangle(0, 0, Width, Height);
        var cornerRadius = GetCornerRadius();

        // Draw elevation shadow
        if (_materialConfig?.EnableElevation == true)
            DrawElevation(g, rect, cornerRadius, _currentElevation);

        // Draw card background
        DrawCardBackground(g, rect, cornerRadius);

        // Draw state layer for interactive cards
        if (_isHovered && _clickable && _materialConfig?.EnableStateLayer == true)
            DrawStateLayer(g, rect, cornerRadius);

        // Draw card border (if needed for outlined style)
        DrawCardBorder(g, rect, cornerRadius);
    }

    /// <summary>
    /// Uses the medium corner radius from the configuration, or 8 px when there is none.
    /// </summary>
    private int GetCornerRadius()
    {
        // Material Design shape system for cards uses medium corner radius
        return _materialConfig?.CornerRadiusMedium ?? 8;
    }

    /// <summary>
    /// Two shadows, both shifted only downward, grow with elevation up to caps. Example at
    /// elevation 2: primary offset 1, blur 3, alpha 12; secondary offset 0.5, blur 4, alpha 8.
    /// Alpha stops growing at 40 and 30.
    /// </summary>
    private void DrawElevation(Graphics g, Rectangle rect, int cornerRadius, float elevation)
    {
        if (elevation <= 0) return;

        var colors = _materialConfig?.Colors ?? new MaterialColors();
        // Only the RGB of Scrim is used; Color.FromArgb replaces its alpha with the computed one.
        var shadowColor = colors.Scrim;

        // Material Design elevation shadows - multiple layers for realistic depth
        var primaryShadowOffset = Math.Min(elevation * 0.5f, 8);
        var primaryShadowBlur = Math.Min(elevation * 1.5f, 16);
        var primaryShadowAlpha = Math.Min((int)(elevation * 6f), 40);
        
        DrawShadow(g, rect, cornerRadius, 0, primaryShadowOffset, primaryShadowBlur, 
                  Color.FromArgb(primaryShadowAlpha, shadowColor));

        // Secondary shadow for more depth
        var secondaryShadowOffset = Math.Min(elevation * 0.25f, 4);
        var secondaryShadowBlur = Math.Min(elevation * 2f, 24);
        var secondaryShadowAlpha = Math.Min((int)(elevation * 4f), 30);
        
        DrawShadow(g, rect, cornerRadius, 0, secondaryShadowOffset, secondaryShadowBlur,
                  Color.FromArgb(secondaryShadowAlpha, shadowColor));
    }

    /// <summary>
    /// Imitates blur by filling blur/2 copies of the shape. Each copy is shifted a further
    /// blur/layers pixels right and down and drawn with lower alpha. Example: blur 4 and alpha 8
    /// give 2 layers with alphaStep 4, one at alpha 8 with no shift and one at alpha 4 shifted 2
    /// px.
    /// </summary>
    private void DrawShadow(Graphics g, Rectangle rect, int cornerRadius, float offsetX, float offsetY, float blur, Color shadowColor)
    {
        // Simulate blur with multiple layers
        var layers = Math.Max(1, (int)(blur / 2));
        // This is integer division, so when alpha is below the layer count alphaStep is 0 and
        // every layer keeps the same alpha.
        var alphaStep = shadowColor.A / layers;

        for (int i = 0; i < layers; i++)
        {
            var currentBlur = i * (blur / layers);
            var shadowRect = new Rectangle(
                (int)(rect.X + offsetX + currentBlur),
                (int)(rect.Y + offsetY + currentBlur),
                rect.Width,
                rect.Height);

            using var shadowBrush = new SolidBrush(
                Color.FromArgb(shadowColor.A - (i * alphaStep), shadowColor));
            
            using var shadowPath = CreateRoundedRectanglePath(shadowRect, cornerRadius);
            g.FillPath(shadowBrush, shadowPath);
        }
    }

    private void DrawCardBackground(Graphics g, Rectangle rect, int cornerRadius)
    {
        var colors = _materialConfig?.Colors ?? new MaterialColors();
        var backgroundColor = GetCardBackgroundColor(colors);

        using var brush = new SolidBrush(backgroundColor);
        using var path = CreateRoundedRectanglePath(rect, cornerRadius);
        g.FillPath(brush, path);
    }

    private void DrawStateLayer(Graphics g, Rectangle rect, int cornerRadius)
    {
        if (_materialConfig?.Colors == null) return;

        using var stateBrush = new SolidBrush(_materialConfig.Colors.StateLayerHover);
        using var path = CreateRoundedRectanglePath(rect, cornerRadius);
        g.FillPath(stateBrush, path);
    }

    private void DrawCardBorder(Graphics g, Rectangle rect, int cornerRadius)
    {
        // Material Design cards typically don't have borders unless they're outlined variant
    }

    /// <summary>
    /// Any resting elevation above 0 uses SurfaceContainer; this reads _elevation, not the animated
    /// value.
    /// </summary>
    private Color GetCardBackgroundColor(MaterialColors colors)
    {
        // Material Design surface colors for cards
        return (int)_elevation > 0 ? colors.SurfaceContainer : colors.Surface;
    }

    /// <summary>
    /// Returns a closed path of four clockwise corner arcs that the caller must dispose; a radius
    /// of 0 or less gives a plain rectangle.
    /// </summary>
    private GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int cornerRadius)
    {
        var path = new GraphicsPath();
        
        if (cornerRadius <= 0)
        {
            path.AddRectangle(rect);
            return path;
        }

        var diameter = cornerRadius * 2;
        var size = new Size(diameter, diameter);
        var arc = new Rectangle(rect.Location, size);

        // Top-left corner
        path.AddArc(arc, 180, 90);
        
        // Top-right corner
        arc.X = rect.Right - diameter;
        path.AddArc(arc, 270, 90);
        
        // Bottom-right corner
        arc.Y = rect.Bottom - diameter;
        path.AddArc(arc, 0, 90);
        
        // Bottom-left corner
        arc.X = rect.Left;
        path.AddArc(arc, 90, 90);
        
        path.CloseFigure();
        return path;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _animationTimer?.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Leaving this empty stops the base panel from filling BackColor before OnPaint, so the card
    /// shape and shadow are the only background drawn.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        // Prevent default background painting - we do custom painting
    }
}
