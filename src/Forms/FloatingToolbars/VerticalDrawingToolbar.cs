/*
 * Shows a narrow, borderless, always-on-top column of seven drawing-tool buttons, a thickness
 * slider, four preset color swatches and a custom-color button, and reports the user's choices to
 * its host through events. The constructor lays out every control at fixed pixel coordinates and
 * then highlights the pen and red. Clicks and hotkeys go through SelectTool, SelectThickness or
 * SelectColor, and slider moves go through the slider handler; each keeps the current-value fields
 * and the highlights in step before the matching event is raised. The host can call the same
 * Select methods to sync the toolbar, and PositionRelativeTo to place it in the bottom-right
 * corner of another form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Models;
using OCRNotesTray.Services;

namespace OCRNotesTray.Forms.FloatingToolbars;

/// <summary>
/// Toolbar vertical - layout de coluna única para flutuar sobre a área selecionada
/// </summary>
public class VerticalDrawingToolbar : Form
{
    private Button _btnPen = null!;
    private Button _btnHighlighter = null!;
    private Button _btnEraser = null!;
    private Button _btnText = null!;
    private Button _btnArrow = null!;
    private Button _btnRectangle = null!;
    private Button _btnCircle = null!;
    private TrackBar _thicknessSlider = null!;
    private Label _thicknessLabel = null!;
    private Button _btnRed = null!;
    private Button _btnYellow = null!;
    private Button _btnBlack = null!;
    private Button _btnWhite = null!;
    private Button _btnCustomColor = null!;

    /// <summary>
    /// These hold the current choices and are written by the Select methods and the slider handler.
    /// They start at Pen, 3 and red to match the slider's initial value and the highlights applied
    /// at the end of CreateVerticalControls.
    /// </summary>
    private DrawingTool _currentTool = DrawingTool.Pen;
    private int _currentThickness = 3;
    private Color _currentColor = Color.Red;

    /// <summary>
    /// These are raised by clicks, slider moves and hotkeys, and by SelectThickness whenever it
    /// moves the slider. SelectTool and SelectColor change only state and visuals and raise
    /// nothing, so a host that calls them does not get its own change echoed back.
    /// </summary>
    public event Action<DrawingTool>? OnToolSelected;
    public event Action<int>? OnThicknessChanged;
    public event Action<Color>? OnColorSelected;
    /// <summary>
    /// Receives KeyData, so the key code arrives together with any Ctrl, Shift or Alt modifiers.
    /// </summary>
    public event Action<Keys>? OnKeyPressed;

    public VerticalDrawingToolbar()
    {
        // The order matters: CreateVerticalControls overwrites the 350 px size set by
        // InitializeFloatingToolbar with the measured height, so swapping the calls would leave
        // the form pinned at 350 px.
        InitializeFloatingToolbar();
        CreateVerticalControls();
        SetupEventHandlers();
    }

    private void InitializeFloatingToolbar()
    {
        // Configuração flutuante
        FormBorderStyle = FormBorderStyle.None;
        TopMost = true;
        ShowInTaskbar = false;
        // A manual start position lets the Location set by PositionRelativeTo take effect, and
        // TopMost keeps the toolbar above ordinary windows.
        StartPosition = FormStartPosition.Manual;

        // Tamanho fixo inicial para layout vertical
        AutoSize = false;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // These 350 px bounds last only until CreateVerticalControls pins the minimum, maximum and
        // height to its computed total of 335 px.
        MinimumSize = new Size(32, 350);
        MaximumSize = new Size(32, 350);
        Size = new Size(32, 350);

        // Cor de fundo escura
        BackColor = Color.FromArgb(60, 60, 60);

        // Border sutil
        Paint += (_, e) =>
        {
            using var pen = new Pen(Color.FromArgb(100, 100, 100), 1);
            // DrawRectangle outlines width + 1 by height + 1 pixels, so subtracting 1 keeps the
            // right and bottom border lines inside the form.
            e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        };

        Console.WriteLine("🎨 VerticalDrawingToolbar: Toolbar vertical de desenho criada");
    }

    private void CreateVerticalControls()
    {
        var toolButtonSize = new Size(28, 28);
        var colorButtonSize = new Size(16, 16); // Bolinhas menores que caem dentro da barra
        var buttonSpacing = 2; // Espaçamento menor entre ferramentas

        // The layout runs top to bottom on currentY. Traced: the tools sit at y = 5, 35, 65 and so
        // on up to 185 (28 px each plus a 2 px gap). The extra 3 px then gives 218 for the size
        // label, 230 for the slider, 267 for the colors label, 277 and 294 for the two swatch
        // rows, 312 for the custom button and 335 as the final height.
        var currentY = 5; // Margem superior menor
        var toolStartX = 2; // Ferramentas mais centralizadas

        // === FERRAMENTAS DE DESENHO (vertical compacto) ===
        _btnPen = CreateToolButton("✏️", "Caneta (P)", toolStartX, currentY, toolButtonSize, DrawingTool.Pen);
        currentY += toolButtonSize.Height + buttonSpacing;

        _btnHighlighter = CreateToolButton("🖍️", "Marca-texto (H)", toolStartX, currentY, toolButtonSize, DrawingTool.Highlighter);
        currentY += toolButtonSize.Height + buttonSpacing;

        _btnEraser = CreateToolButton("🧹", "Borracha (E)", toolStartX, currentY, toolButtonSize, DrawingTool.Eraser);
        currentY += toolButtonSize.Height + buttonSpacing;

        _btnText = CreateToolButton("T", "Texto (T)", toolStartX, currentY, toolButtonSize, DrawingTool.Text);
        currentY += toolButtonSize.Height + buttonSpacing;

        _btnArrow = CreateToolButton("→", "Seta (A)", toolStartX, currentY, toolButtonSize, DrawingTool.Arrow);
        currentY += toolButtonSize.Height + buttonSpacing;

        _btnRectangle = CreateToolButton("▭", "Retângulo (R)", toolStartX, currentY, toolButtonSize, DrawingTool.Rectangle);
        currentY += toolButtonSize.Height + buttonSpacing;

        _btnCircle = CreateToolButton("○", "Círculo (C)", toolStartX, currentY, toolButtonSize, DrawingTool.Circle);
        currentY += toolButtonSize.Height + buttonSpacing + 3; // Pequeno espaço antes do slider

        // === CONTROLE DE ESPESSURA (slider vertical) ===
        _thicknessLabel = new Label
        {
            Text = "3px",
            Location = new Point(2, currentY),
            Size = new Size(28, 10),
            Font = new Font("Segoe UI", 6, FontStyle.Bold),
            ForeColor = Color.White,
            TextAlign = ContentAlignment.MiddleCenter
        };
        Controls.Add(_thicknessLabel);
        currentY += 12;

        _thicknessSlider = new TrackBar
        {
            Location = new Point(1, currentY),
            Size = new Size(30, 35),
            Minimum = 1,
            Maximum = 12,
            Value = 3,
            TickFrequency = 2,
            Orientation = Orientation.Vertical,
            BackColor = Color.FromArgb(60, 60, 60),
            TickStyle = TickStyle.None
        };
        // The handler is attached after the initializer sets Value to 3, so building the slider
        // raises no thickness event. From here on, every change of Value, whether from the user or
        // from SelectThickness, runs the handler.
        _thicknessSlider.ValueChanged += OnThicknessSliderChanged;
        Controls.Add(_thicknessSlider);
        currentY += 37;

        // === BOLINHAS DE COR (dentro da área da barra) ===
        var colorsLabel = new Label
        {
            Text = "Cores",
            Location = new Point(2, currentY),
            Size = new Size(28, 10),
            Font = new Font("Segoe UI", 6, FontStyle.Bold),
            ForeColor = Color.White,
            TextAlign = ContentAlignment.MiddleCenter
        };
        Controls.Add(colorsLabel);
        currentY += 10;

        // Matriz 2x2 para caber na largura estreita da barra vertical
        _btnRed = CreateColorButton(Color.Red, "Vermelho", 2, currentY, colorButtonSize);
        _btnYellow = CreateColorButton(Color.Yellow, "Amarelo", 18, currentY, colorButtonSize);
        currentY += colorButtonSize.Height + 1;

        _btnBlack = CreateColorButton(Color.Black, "Preto", 2, currentY, colorButtonSize);
        _btnWhite = CreateColorButton(Color.White, "Branco", 18, currentY, colorButtonSize);
        currentY += colorButtonSize.Height + 2;

        // Botão de cor personalizada - largura total, linha separada
        _btnCustomColor = new Button
        {
            Text = "...",
            Location = new Point(2, currentY),
            Size = new Size(28, 18),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(100, 100, 100),
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 7, FontStyle.Bold)
        };
        _btnCustomColor.FlatAppearance.BorderSize = 1;
        _btnCustomColor.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
        _btnCustomColor.Click += OnCustomColorClick;

        var tooltip = CreateCompactToolTip();
        tooltip.SetToolTip(_btnCustomColor, "Cores Personalizadas");

        Controls.Add(_btnCustomColor);
        currentY += _btnCustomColor.Height + 5;

        // Ajusta tamanho da toolbar para layout vertical
        Height = currentY;
        Width = 32; // Bem estreita para ficar ao lado da área selecionada

        // Força o tamanho fixo para layout vertical
        MinimumSize = new Size(32, currentY);
        // Equal minimum and maximum sizes pin the form at 32 px by the computed height, so later
        // size changes are clamped back to it.
        MaximumSize = new Size(32, currentY);

        // Define estados visuais iniciais
        SelectTool(DrawingTool.Pen);
        // Both Select calls come last because they read every tool and color button, and they
        // raise no events, so the host hears nothing during construction.
        SelectColor(Color.Red);

        Console.WriteLine($"🎨 VerticalDrawingToolbar: {currentY}px altura, 7 ferramentas + slider + matriz 2x2 cores criadas");
    }

    /// <summary>
    /// Cria ToolTip padronizado com visual compacto e consistente
    /// </summary>
    private ToolTip CreateCompactToolTip()
    {
        // Each call creates a separate ToolTip, so the toolbar ends up owning twelve: one for each
        // of the seven tool buttons, the four swatches and the custom-color button.
        var toolTip = new ToolTip
        {
            AutoPopDelay = 2500,
            InitialDelay = 600,
            ReshowDelay = 100,
            ShowAlways = true,
            IsBalloon = false,
            BackColor = Color.FromArgb(32, 32, 32),
            ForeColor = Color.FromArgb(220, 220, 220),
            UseAnimation = false,
            UseFading = false
        };
        // Sem container, só a toolbar o libera: junto com ela
        Disposed += (_, _) => toolTip.Dispose();
        return toolTip;
    }

    private Button CreateToolButton(string text, string tooltip, int x, int y, Size size, DrawingTool tool)
    {
        // The DrawingTool stored in Tag lets the single shared OnToolButtonClick handler tell the
        // seven buttons apart.
        var button = new Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = size,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(80, 80, 80),
            ForeColor = Color.White,
            Font = new Font("Segoe UI Emoji", 10, FontStyle.Bold),
            Tag = tool
        };

        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(100, 100, 100);

        var tooltipObj = CreateCompactToolTip();
        tooltipObj.SetToolTip(button, tooltip);
        button.Click += OnToolButtonClick;
        Controls.Add(button);

        return button;
    }

    private void OnThicknessSliderChanged(object? sender, EventArgs e)
    {
        // _currentThickness follows the slider, so after any slider change it lies in 1 to 12 and
        // listeners receive the same value the label shows.
        if (_thicknessSlider != null && _thicknessLabel != null)
        {
            _currentThickness = _thicknessSlider.Value;
            _thicknessLabel.Text = $"{_currentThickness}px";
            OnThicknessChanged?.Invoke(_currentThickness);

            Console.WriteLine($"📏 Espessura alterada via slider: {_currentThickness}px");
        }
    }

    private Button CreateColorButton(Color color, string tooltip, int x, int y, Size size)
    {
        // Tag holds the preset Color; OnColorButtonClick reads it to learn which color was
        // clicked, and SelectColor reads it to restore each border.
        var button = new Button
        {
            Location = new Point(x, y),
            Size = size,
            FlatStyle = FlatStyle.Flat,
            BackColor = color,
            Tag = color
        };

        // Border diferenciado para cores claras
        if (color == Color.White || color == Color.Yellow)
        {
            // SelectColor repeats this white-or-yellow rule when it clears the highlight, so a
            // change to the border here must be made there too.
            button.FlatAppearance.BorderSize = 2;
            button.FlatAppearance.BorderColor = Color.Gray;
        }
        else
        {
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
        }

        var tooltipObj = CreateCompactToolTip();
        tooltipObj.SetToolTip(button, tooltip);
        button.Click += OnColorButtonClick;
        Controls.Add(button);

        return button;
    }

    private void SetupEventHandlers()
    {
        // KeyPreview lets the form see key presses first even when a button or the slider has
        // focus, so the hotkeys work wherever focus sits inside the toolbar.
        KeyPreview = true;
        KeyDown += OnFormKeyDown;
    }

    private void OnToolButtonClick(object? sender, EventArgs e)
    {
        if (sender is Button button && button.Tag is DrawingTool tool)
        {
            SelectTool(tool);
            OnToolSelected?.Invoke(tool);
        }
    }

    private void OnCustomColorClick(object? sender, EventArgs e)
    {
        // The dialog opens on the current color. On cancel nothing changes and no event is raised.
        // A picked color equal to a preset, such as pure red, highlights that preset's swatch
        // instead of the custom button.
        using var colorDialog = new ColorDialog
        {
            Color = _currentColor,
            FullOpen = true,
            AllowFullOpen = true
        };

        if (colorDialog.ShowDialog() == DialogResult.OK)
        {
            SelectColor(colorDialog.Color);
            OnColorSelected?.Invoke(colorDialog.Color);
            Console.WriteLine($"🎨 Cor personalizada selecionada: {colorDialog.Color.Name}");
        }
    }

    private void OnColorButtonClick(object? sender, EventArgs e)
    {
        if (sender is Button button && button.Tag is Color color)
        {
            SelectColor(color);
            OnColorSelected?.Invoke(color);
        }
    }

    // Métodos públicos para controle externo
    public void SelectTool(DrawingTool tool)
    {
        // All seven tool buttons are reset to gray and then one is painted blue. A value outside
        // the seven listed tools highlights the pen button, while _currentTool keeps the value
        // passed in.
        _currentTool = tool;

        // Reset visual de todas as ferramentas
        foreach (var btn in new[] { _btnPen, _btnHighlighter, _btnEraser, _btnText, _btnArrow, _btnRectangle, _btnCircle })
        {
            btn.BackColor = Color.FromArgb(80, 80, 80);
        }

        // Destaca a ferramenta selecionada
        var selectedButton = tool switch
        {
            DrawingTool.Pen => _btnPen,
            DrawingTool.Highlighter => _btnHighlighter,
            DrawingTool.Eraser => _btnEraser,
            DrawingTool.Text => _btnText,
            DrawingTool.Arrow => _btnArrow,
            DrawingTool.Rectangle => _btnRectangle,
            DrawingTool.Circle => _btnCircle,
            _ => _btnPen
        };

        selectedButton.BackColor = Color.FromArgb(0, 122, 204);
    }

    public void SelectThickness(int thickness)
    {
        _currentThickness = thickness;

        if (_thicknessSlider != null && _thicknessLabel != null)
        {
            // The value is clamped to the slider's range of 1 to 12, so 20 moves the slider to 12.
            // When this changes Value, the ValueChanged handler runs and raises
            // OnThicknessChanged, so unlike the other Select methods this one can notify
            // listeners; setting the same value raises nothing.
            _thicknessSlider.Value = Math.Max(_thicknessSlider.Minimum, Math.Min(_thicknessSlider.Maximum, thickness));
            _thicknessLabel.Text = $"{thickness}px";

            Console.WriteLine($"📏 Espessura selecionada: {thickness}px");
        }
    }

    public void SelectColor(Color color)
    {
        _currentColor = color;

        // Reset visual de todos os botões de cor
        foreach (var btn in new[] { _btnRed, _btnYellow, _btnBlack, _btnWhite })
        {
            var btnColor = (Color)btn.Tag!;
            btn.FlatAppearance.BorderSize = (btnColor == Color.White || btnColor == Color.Yellow) ? 2 : 1;
            btn.FlatAppearance.BorderColor = (btnColor == Color.White || btnColor == Color.Yellow) ? Color.Gray : Color.FromArgb(120, 120, 120);
        }

        _btnCustomColor.BackColor = Color.FromArgb(100, 100, 100);
        _btnCustomColor.FlatAppearance.BorderSize = 1;
        _btnCustomColor.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);

        // Destaca a cor selecionada
        Button? selectedButton = color.ToArgb() switch
        {
            var id when id == Color.Red.ToArgb() => _btnRed,
            var id when id == Color.Yellow.ToArgb() => _btnYellow,
            var id when id == Color.Black.ToArgb() => _btnBlack,
            var id when id == Color.White.ToArgb() => _btnWhite,
            _ => null
        };

        if (selectedButton != null)
        {
            selectedButton.FlatAppearance.BorderSize = 3;
            selectedButton.FlatAppearance.BorderColor = Color.Gold;
        }
        else
        {
            _btnCustomColor.BackColor = _currentColor;
            _btnCustomColor.FlatAppearance.BorderSize = 3;
            _btnCustomColor.FlatAppearance.BorderColor = Color.Gold;
        }
    }

    private void OnFormKeyDown(object? sender, KeyEventArgs e)
    {
        // Hotkeys para ferramentas (Ctrl+letra são atalhos do editor, repassados abaixo)
        var toolHotkey = e.Control ? null : e.KeyCode switch
        {
            Keys.P => DrawingTool.Pen,
            Keys.H => DrawingTool.Highlighter,
            Keys.E => DrawingTool.Eraser,
            Keys.T => DrawingTool.Text,
            Keys.A => DrawingTool.Arrow,
            Keys.R => DrawingTool.Rectangle,
            Keys.C => DrawingTool.Circle,
            _ => (DrawingTool?)null
        };

        // With Ctrl held no tool is chosen, so a Ctrl+letter shortcut reaches only OnKeyPressed.
        // The digit keys below are matched whether or not Ctrl is held.
        if (toolHotkey.HasValue)
        {
            SelectTool(toolHotkey.Value);
            OnToolSelected?.Invoke(toolHotkey.Value);
        }

        // Hotkeys para espessura (1, 3, 5, 8 ou numpad 1, 3, 5, 8)
        var thicknessHotkey = e.KeyCode switch
        {
            Keys.D1 or Keys.NumPad1 => 1,
            Keys.D3 or Keys.NumPad3 => 3,
            Keys.D5 or Keys.NumPad5 => 5,
            Keys.D8 or Keys.NumPad8 => 8,
            _ => (int?)null
        };

        if (thicknessHotkey.HasValue)
        {
            // A new value is announced by the slider's ValueChanged; only an unchanged one is announced here.
            var unchanged = _thicknessSlider.Value == thicknessHotkey.Value;
            // Traced: with the slider at 3, key 5 moves it and its handler sends one event with 5.
            // Key 3 leaves it unchanged, so the next line sends the only event, and each hotkey
            // notifies exactly once.
            SelectThickness(thicknessHotkey.Value);
            if (unchanged) OnThicknessChanged?.Invoke(thicknessHotkey.Value);
        }

        // Every key is forwarded with its modifiers, including ones already handled above.
        OnKeyPressed?.Invoke(e.KeyData);
    }

    public void PositionRelativeTo(Form parentForm, int margin = 15)
    {
        // A null parent leaves the toolbar where it is.
        if (parentForm == null) return;

        var screenBounds = MultiMonitorHelper.GetScreenFromWindow(parentForm);

        // Posiciona no canto inferior direito do formulário pai
        var x = parentForm.Right - Width - margin;
        // This places the toolbar inside the parent's bottom-right corner. Example: a parent with
        // Right 1000 and Bottom 800, a toolbar of 32 by 335 and a margin of 15 give x = 953 and y
        // = 450.
        var y = parentForm.Bottom - Height - margin;
        var newBounds = new Rectangle(x, y, Width, Height);

        // Garante que fique dentro da tela
        if (!screenBounds.WorkingArea.Contains(newBounds))
        {
            // Only overflow past the working area's right and bottom edges is corrected, pulling
            // the toolbar back to 5 px inside that edge; the left and top edges are not adjusted.
            if (x + Width > screenBounds.WorkingArea.Right)
            {
                x = screenBounds.WorkingArea.Right - Width - 5;
            }

            if (y + Height > screenBounds.WorkingArea.Bottom)
            {
                y = screenBounds.WorkingArea.Bottom - Height - 5;
            }
        }

        Location = new Point(x, y);
        Console.WriteLine($"🎨 VerticalDrawingToolbar posicionada no monitor {screenBounds.DeviceName}: ({x}, {y})");
    }
}
