/*
 * Draws a custom-painted button in layers: a background that depends on the style, hover and press
 * tints, expanding ripple circles, an optional focus ring and centered text. The mouse and key
 * handlers only set the hover, pressed and focused flags, add ripples and start one of two 16 ms
 * timers. The animation timer eases _hoverProgress and _pressedProgress toward those flags, and
 * the ripple timer drops expired ripples; each timer stops itself when it has nothing left to do.
 * OnPaint reads that shared state on every invalidation. When MaterialConfiguration is null, no
 * ripples, state layers or focus ring are drawn, and fixed fallbacks supply colors, sizes and
 * times.
 */
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Controls;

/// <summary>
/// Material Design Button control with ripple effects, state layers, and focus ring
/// </summary>
public class MaterialButton : Button
{
    /// <summary>
    /// Optional; while it is null, state layers, ripples and the focus ring are all skipped, and
    /// lookups fall back to fixed numbers.
    /// </summary>
    private MaterialConfiguration? _materialConfig;
    /// <summary>
    /// Chooses the fill, border and text colors; any value other than Outlined or Text is painted
    /// like a filled button.
    /// </summary>
    private MaterialButtonStyle _buttonStyle;
    /// <summary>
    /// Input targets: the handlers flip these at once, and the animation timer then moves the
    /// progress fields toward them over several ticks.
    /// </summary>
    private bool _isHovered;
    private bool _isPressed;
    private bool _isFocused;
    /// <summary>
    /// Runs only while at least one ripple is live; its tick removes finished ripples and stops the
    /// timer once the list is empty.
    /// </summary>
    private System.Windows.Forms.Timer? _rippleTimer;
    /// <summary>
    /// Drives hover and press easing; any hover or press change starts it, and it stops once both
    /// progress values have settled.
    /// </summary>
    private System.Windows.Forms.Timer? _animationTimer;
    /// <summary>
    /// Ranges from 0 to 1 and scales the alpha of the hover and pressed state layer colors.
    /// </summary>
    private float _hoverProgress;
    private float _pressedProgress;
    /// <summary>
    /// Ripples currently drawn; the ripple timer removes each one once its age passes the
    /// configured duration.
    /// </summary>
    private List<RippleEffect> _ripples = new();

    [Category("Material Design")]
    [Description("The style of the Material button")]
    public MaterialButtonStyle ButtonStyle
    {
        get => _buttonStyle;
        set
        {
            // Assigning the same style again skips a needless repaint.
            if (_buttonStyle != value)
            {
                _buttonStyle = value;
                Invalidate();
            }
        }
    }

    [Category("Material Design")]
    [Description("The Material configuration for this button")]
    public MaterialConfiguration? MaterialConfig
    {
        get => _materialConfig;
        set
        {
            _materialConfig = value;
            Invalidate();
        }
    }

    public MaterialButton()
    {
        // UserPaint with AllPaintingInWmPaint and double buffering makes OnPaint draw everything
        // off-screen in one pass; ResizeRedraw repaints the whole control on resize, because every
        // shape is built from Width and Height.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | 
                ControlStyles.DoubleBuffer | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
        
        // A flat style with no border keeps the base button's own edge from showing; a transparent
        // back color lets the rounded corners show the parent.
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        BackColor = Color.Transparent;
        UseVisualStyleBackColor = false;
        Cursor = Cursors.Hand;
        
        Size = new Size(88, 32);
        Font = new Font("Segoe UI", 9F, FontStyle.Regular);
        
        // The timers are created here but not started; input events start them.
        InitializeTimers();
    }

    private void InitializeTimers()
    {
        // The 16 ms interval is also the frame length that the step math in AnimationTimer_Tick
        // divides by.
        _rippleTimer = new System.Windows.Forms.Timer { Interval = 16 }; // ~60fps
        _rippleTimer.Tick += RippleTimer_Tick;

        _animationTimer = new System.Windows.Forms.Timer { Interval = 16 }; // ~60fps
        _animationTimer.Tick += AnimationTimer_Tick;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        _isHovered = true;
        // The hover flag changes at once, and the visible tint follows through the animation
        // timer.
        StartHoverAnimation(true);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _isHovered = false;
        StartHoverAnimation(false);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        _isPressed = true;
        StartPressAnimation(true);
        
        // The == true test treats a null configuration as ripples off.
        if (_materialConfig?.EnableRippleEffect == true)
        {
            CreateRipple(e.Location);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // Press progress eases back to 0, while any ripple already started keeps expanding until
        // it expires.
        _isPressed = false;
        StartPressAnimation(false);
    }

    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        _isFocused = true;
        // Focus has no animation, so a single repaint shows or hides the ring.
        Invalidate();
    }

    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        _isFocused = false;
        Invalidate();
    }

    // Suporte para eventos de teclado (Enter/Space)
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        
        // Simular comportamento de clique para Enter e Space
        if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter)
        {
            // Space and Enter give the same press visuals as a mouse press.
            _isPressed = true;
            StartPressAnimation(true);
            
            // Keyboard presses have no pointer position, so the ripple starts at the center; for
            // an 88 x 32 button that is (44, 16).
            if (_materialConfig?.EnableRippleEffect == true)
            {
                // Criar ripple no centro do botão para eventos de teclado
                CreateRipple(new Point(Width / 2, Height / 2));
            }
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        
        // Completar comportamento de clique para Enter e Space
        if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter)
        {
            _isPressed = false;
            StartPressAnimation(false);
        }
    }

    private void CreateRipple(Point center)
    {
        // StartTime holds Environment.TickCount milliseconds; the tick and paint code measure age
        // by plain subtraction from it.
        var ripple = new RippleEffect
        {
            Center = center,
            StartTime = Environment.TickCount,
            MaxRadius = CalculateMaxRippleRadius(center)
        };

        _ripples.Add(ripple);

        // The constructor has already created the timer, so the ! holds; starting it only when it
        // is stopped lets one timer serve every ripple.
        if (!_rippleTimer!.Enabled)
            _rippleTimer.Start();
    }

    /// <summary>
    /// Returns the distance from center to the farthest corner, so a full-size ripple covers the
    /// whole button, capped by RippleMaxRadius or 150. Example: an 88 x 32 button pressed at (44,
    /// 16) has every corner sqrt(44² + 16²) ≈ 46.8 away, which is under the cap, so 46.8 is used.
    /// </summary>
    private float CalculateMaxRippleRadius(Point center)
    {
        var maxDistance = 0f;
        var corners = new[]
        {
            new Point(0, 0),
            new Point(Width, 0),
            new Point(Width, Height),
            new Point(0, Height)
        };

        foreach (var corner in corners)
        {
            var distance = (float)Math.Sqrt(
                Math.Pow(corner.X - center.X, 2) + 
                Math.Pow(corner.Y - center.Y, 2));
            maxDistance = Math.Max(maxDistance, distance);
        }

        return Math.Min(maxDistance, _materialConfig?.RippleMaxRadius ?? 150f);
    }

    /// <summary>
    /// The tick reads _isHovered and _isPressed to find the direction, so starting the shared timer
    /// is all that is needed here.
    /// </summary>
    private void StartHoverAnimation(bool hovering)
    {
        if (!_animationTimer!.Enabled)
            _animationTimer.Start();
    }

    private void StartPressAnimation(bool pressing)
    {
        if (!_animationTimer!.Enabled)
            _animationTimer.Start();
    }

    /// <summary>
    /// Ripples older than the duration (350 ms without a configuration) are dropped; when none
    /// remain the timer stops, and the final Invalidate still repaints so the last ripple
    /// disappears.
    /// </summary>
    private void RippleTimer_Tick(object? sender, EventArgs e)
    {
        var currentTime = Environment.TickCount;
        var duration = _materialConfig?.RippleAnimationDuration ?? 350;

        _ripples.RemoveAll(r => currentTime - r.StartTime > duration);

        if (_ripples.Count == 0)
            _rippleTimer!.Stop();

        Invalidate();
    }

    /// <summary>
    /// Each tick moves a progress value one fixed step toward its target, with step = 1 / (duration
    /// / 16). The 150 ms hover fallback gives 16/150 ≈ 0.107, so about 10 ticks; the 100 ms press
    /// fallback gives 0.16, about 7 ticks.
    /// </summary>
    private void AnimationTimer_Tick(object? sender, EventArgs e)
    {
        var needsUpdate = false;
        var hoverDuration = _materialConfig?.Motion.DurationShort3 ?? 150; // ~150ms for hover state
        var pressDuration = _materialConfig?.Motion.DurationShort2 ?? 100;  // ~100ms for press state

        var targetHover = _isHovered ? 1f : 0f;
        var hoverStep = 1f / (hoverDuration / 16f); // Step based on duration
        // Below 0.01 the easing ends; the clamp to 0..1 stops the last step from overshooting, so
        // from 0 the tenth hover step of 1.067 lands exactly on 1.
        if (Math.Abs(_hoverProgress - targetHover) > 0.01f)
        {
            _hoverProgress += _hoverProgress < targetHover ? hoverStep : -hoverStep;
            _hoverProgress = Math.Max(0f, Math.Min(1f, _hoverProgress));
            needsUpdate = true;
        }

        var targetPress = _isPressed ? 1f : 0f;
        var pressStep = 1f / (pressDuration / 16f); // Step based on duration
        if (Math.Abs(_pressedProgress - targetPress) > 0.01f)
        {
            _pressedProgress += _pressedProgress < targetPress ? pressStep : -pressStep;
            _pressedProgress = Math.Max(0f, Math.Min(1f, _pressedProgress));
            needsUpdate = true;
        }

        // The timer stops only when neither value moved on this tick and both are within 0.01 of
        // their targets; a later flag change restarts it through the handlers.
        if (!needsUpdate && Math.Abs(_hoverProgress - targetHover) < 0.01f && Math.Abs(_pressedProgress - targetPress) < 0.01f)
            _animationTimer!.Stop();

        if (needsUpdate)
            Invalidate();
    }

    /// <summary>
    /// Layers are painted back to front, so each covers the one before: background, state tints,
    /// ripples, focus ring, and text on top.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.CompositingQuality = CompositingQuality.HighQuality;

        var rect = new Rectangle(0, 0, Width, Height);
        var cornerRadius = GetCornerRadius();

        // Draw button background
        DrawButtonBackground(g, rect, cornerRadius);

        // Draw state layer overlay
        DrawStateLayers(g, rect, cornerRadius);

        // Draw ripples
        DrawRipples(g);

        // Draw focus ring
        if (_isFocused && _materialConfig?.ShowFocusRing == true)
            DrawFocusRing(g, rect, cornerRadius);

        // Draw text
        DrawButtonText(g, rect);
    }

    /// <summary>
    /// Uses the small corner radius from the configuration, or 4 px when there is none.
    /// </summary>
    private int GetCornerRadius()
    {
        // Material Design shape system guidelines
        return _materialConfig?.CornerRadiusSmall ?? 4;
    }

    private void DrawButtonBackground(Graphics g, Rectangle rect, int cornerRadius)
    {
        // A default-constructed MaterialColors supplies the colors when no configuration is set.
        var colors = _materialConfig?.Colors ?? new MaterialColors();
        var backgroundColor = GetBackgroundColor(colors);

        using var path = CreateRoundedRectanglePath(rect, cornerRadius);
        
        // Outlined fills Surface and then strokes a 1 px Outline border on the same path. Text
        // paints nothing, so only state layers and ripples show. Every other style fills with
        // GetBackgroundColor: Primary, or StateLayerDisabled for a disabled Filled button.
        if (_buttonStyle == MaterialButtonStyle.Outlined)
        {
            // Outlined buttons have a surface background with a border
            using var surfaceBrush = new SolidBrush(colors.Surface);
            g.FillPath(surfaceBrush, path);
            
            using var pen = new Pen(colors.Outline, 1f);
            g.DrawPath(pen, path);
        }
        else if (_buttonStyle == MaterialButtonStyle.Text)
        {
            // Text buttons are transparent until interacted with state layer
            return;
        }
        else
        {
            // Filled buttons have primary background
            using var brush = new SolidBrush(backgroundColor);
            g.FillPath(brush, path);
        }
    }

    private void DrawStateLayers(Graphics g, Rectangle rect, int cornerRadius)
    {
        // A null configuration, or EnableStateLayer off, draws no tint even while the progress
        // values animate.
        if (_materialConfig?.EnableStateLayer != true)
            return;

        var colors = _materialConfig.Colors;
        using var path = CreateRoundedRectanglePath(rect, cornerRadius);

        // Alpha scales with progress: a hover color of alpha 20 at progress 0.5 is drawn at alpha
        // 10. Hover and press tints stack while both are active.
        if (_hoverProgress > 0)
        {
            using var hoverBrush = new SolidBrush(
                Color.FromArgb((int)(colors.StateLayerHover.A * _hoverProgress), 
                              colors.StateLayerHover));
            g.FillPath(hoverBrush, path);
        }

        if (_pressedProgress > 0)
        {
            using var pressBrush = new SolidBrush(
                Color.FromArgb((int)(colors.StateLayerPressed.A * _pressedProgress), 
                              colors.StateLayerPressed));
            g.FillPath(pressBrush, path);
        }
    }

    private void DrawRipples(Graphics g)
    {
        if (_materialConfig?.EnableRippleEffect != true)
            return;

        var currentTime = Environment.TickCount;
        var duration = _materialConfig.RippleAnimationDuration;

        foreach (var ripple in _ripples)
        {
            // The radius grows linearly from 0 to MaxRadius while the alpha fades linearly to 0.
            // Example: duration 350 ms, 175 ms elapsed, MaxRadius 46.8 gives radius 23.4 and half
            // of RippleColor's alpha.
            var elapsed = currentTime - ripple.StartTime;
            var progress = Math.Min(1f, (float)elapsed / duration);
            var radius = ripple.MaxRadius * progress;
            var alpha = (int)((1f - progress) * _materialConfig.Colors.RippleColor.A);

            // A ripple at full age gets alpha 0 and is skipped here, even before the ripple timer
            // removes it.
            if (alpha > 0)
            {
                using var brush = new SolidBrush(
                    Color.FromArgb(alpha, _materialConfig.Colors.RippleColor));

                // The square bounding box centers the circle on the press point.
                var rippleRect = new RectangleF(
                    ripple.Center.X - radius,
                    ripple.Center.Y - radius,
                    radius * 2,
                    radius * 2);

                g.FillEllipse(brush, rippleRect);
            }
        }
    }

    private void DrawFocusRing(Graphics g, Rectangle rect, int cornerRadius)
    {
        if (_materialConfig == null) return;

        // The ring is 2 px inside each side, so it stays within the client area that is drawn, and
        // its radius shrinks by 2 to stay concentric with the button shape.
        var focusRect = new Rectangle(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4);
        using var path = CreateRoundedRectanglePath(focusRect, cornerRadius - 2);
        // The pen width comes from FocusRingWidth; the ring is drawn over ripples but under the
        // text.
        using var pen = new Pen(_materialConfig.Colors.FocusIndicator, _materialConfig.FocusRingWidth);
        g.DrawPath(pen, path);
    }

    private void DrawButtonText(Graphics g, Rectangle rect)
    {
        // With empty text only this pass is skipped; everything else is still painted.
        if (string.IsNullOrEmpty(Text))
            return;

        var colors = _materialConfig?.Colors ?? new MaterialColors();
        var textColor = GetTextColor(colors);

        using var brush = new SolidBrush(textColor);
        using var format = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        };

        g.DrawString(Text, Font, brush, rect, format);
    }

    private Color GetBackgroundColor(MaterialColors colors)
    {
        return _buttonStyle switch
        {
            MaterialButtonStyle.Filled => Enabled ? colors.Primary : colors.StateLayerDisabled,
            MaterialButtonStyle.Outlined => colors.Surface,
            MaterialButtonStyle.Text => Color.Transparent,
            _ => colors.Primary
        };
    }

    /// <summary>
    /// Disabled buttons in any of the listed styles fall back to OnSurface text; unlisted styles
    /// use OnPrimary, which matches their Primary fill.
    /// </summary>
    private Color GetTextColor(MaterialColors colors)
    {
        return _buttonStyle switch
        {
            MaterialButtonStyle.Filled => Enabled ? colors.OnPrimary : colors.OnSurface,
            MaterialButtonStyle.Outlined => Enabled ? colors.Primary : colors.OnSurface,
            MaterialButtonStyle.Text => Enabled ? colors.Primary : colors.OnSurface,
            _ => colors.OnPrimary
        };
    }

    /// <summary>
    /// Builds a closed path from four quarter-circle arcs, clockwise from the top-left, and
    /// GraphicsPath joins them with straight edges. The caller owns and disposes the returned path.
    /// A radius of 0 or less gives a plain rectangle; for example, the focus ring on a radius-2
    /// button asks for 0.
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

    /// <summary>
    /// The timers are disposed only on explicit disposal, before the base control is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _rippleTimer?.Dispose();
            _animationTimer?.Dispose();
        }
        base.Dispose(disposing);
    }
}

/// <summary>
/// Represents a ripple effect animation
/// </summary>
internal class RippleEffect
{
    /// <summary>
    /// Center is in client coordinates, StartTime is a TickCount value in milliseconds, and
    /// MaxRadius is the final radius in pixels.
    /// </summary>
    public Point Center { get; set; }
    public int StartTime { get; set; }
    public float MaxRadius { get; set; }
}
