using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Forms.FloatingToolbars;

/// <summary>
/// Toolbar flutuante do lado direito apenas para ações (Undo, Redo, Save, Copy, OCR, Recapture)
/// </summary>
public class RightToolbarForm : Form
{
    /// <summary>
    /// Action buttons stacked in one column; Undo and Redo are later enabled or greyed by
    /// UpdateButtonStates.
    /// </summary>
    private Button _btnUndo = null!;
    private Button _btnRedo = null!;
    private Button _btnSave = null!;
    private Button _btnCopy = null!;
    private Button _btnOCR = null!;
    private Button _btnRecapture = null!;
    private Button _btnClose = null!;
    
    // Eventos
    public event Action? OnUndoRequested;
    public event Action? OnRedoRequested;
    public event Action? OnSaveRequested;
    public event Action? OnCopyRequested;
    public event Action? OnOCRRequested;
    public event Action? OnRecaptureRequested;
    public event Action? OnCloseRequested;
    
    /// <summary>
    /// The Size assignment after setup repeats the fixed 40x264 set in InitializeFloatingToolbar;
    /// min and max already pin it, so both must change together.
    /// </summary>
    public RightToolbarForm()
    {
        InitializeFloatingToolbar();
        CreateActionButtons();
        SetupEventHandlers();
        
        // Tamanho vertical: 40px largura x 264px altura (7 botões x 32px + espaçamentos)
        Size = new Size(40, 264);
    }
    
    /// <summary>
    /// Configurar toolbar flutuante
    /// </summary>
    private void InitializeFloatingToolbar()
    {
        // Configuração da janela flutuante
        FormBorderStyle = FormBorderStyle.None;
        TopMost = true;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual; // Será posicionada manualmente
        
        // Tamanho fixo
        AutoSize = false;
        // 264 = 5px top padding + 6 gaps of 37px (32px button + 5px space) + 32px last button +
        // 5px bottom: 5 + 222 + 32 + 5.
        Size = new Size(40, 264); // Altura para 7 botões verticais (7 x 32 + espaçamentos + margens)
        // Minimum and maximum equal to Size stop any resize, so the button column never reflows.
        MinimumSize = new Size(40, 264);
        MaximumSize = new Size(40, 264); // Tamanho fixo
        
        // Aparência da toolbar
        BackColor = Color.FromArgb(60, 60, 60);
        
        // Desenhar borda
        Paint += (s, e) =>
        {
            using (var pen = new Pen(Color.FromArgb(100, 100, 100), 1))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        };
        
        Console.WriteLine("⚡ RightToolbarForm: Toolbar de ações flutuante criada");
    }
    
    /// <summary>
    /// Criar apenas botões de ações em layout vertical
    /// </summary>
    private void CreateActionButtons()
    {
        // Buttons sit at x = 4 so a 32px button leaves 4px on each side of the 40px width.
        var buttonSize = new Size(32, 32);
        
        // Posições verticais para os botões (5px padding inicial + 37px espaçamento)
        _btnUndo = CreateActionButton("↶", "Desfazer (Ctrl+Z)", 4, 5, buttonSize);
        _btnUndo.Click += (s, e) => OnUndoRequested?.Invoke();
        
        _btnRedo = CreateActionButton("↷", "Refazer (Ctrl+Y)", 4, 42, buttonSize);
        _btnRedo.Click += (s, e) => OnRedoRequested?.Invoke();
        
        _btnSave = CreateActionButton("💾", "Salvar (Ctrl+S)", 4, 79, buttonSize);
        // Save, Copy and OCR raise their own event and then OnCloseRequested, so subscribers see
        // the action before the close; Undo, Redo and Recapture leave the editor open.
        _btnSave.Click += (s, e) => { OnSaveRequested?.Invoke(); OnCloseRequested?.Invoke(); };
        
        _btnCopy = CreateActionButton("📋", "Copiar (Ctrl+C)", 4, 116, buttonSize);
        _btnCopy.Click += (s, e) => { OnCopyRequested?.Invoke(); OnCloseRequested?.Invoke(); };
        
        _btnOCR = CreateActionButton("🔍", "OCR - Extrair Texto", 4, 153, buttonSize);
        _btnOCR.Click += (s, e) => { OnOCRRequested?.Invoke(); OnCloseRequested?.Invoke(); };
        
        _btnRecapture = CreateActionButton("📸", "Recapturar Área (R)", 4, 190, buttonSize);
        _btnRecapture.Click += (s, e) => OnRecaptureRequested?.Invoke();
        
        _btnClose = CreateActionButton("❌", "Fechar Editor (Esc)", 4, 227, buttonSize);
        _btnClose.Click += (s, e) => OnCloseRequested?.Invoke();
        
        Console.WriteLine("⚡ RightToolbarForm: 7 ações criadas em layout vertical incluindo fechar");
    }
    
    /// <summary>
    /// Criar botão de ação
    /// </summary>
    private Button CreateActionButton(string text, string tooltip, int x, int y, Size size)
    {
        // Each button gets its own Font instance; it is not shared between buttons.
        var button = new Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = size,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(80, 80, 80),
            ForeColor = Color.White,
            Font = new Font("Segoe UI Emoji", 12, FontStyle.Bold)
        };
        
        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(100, 100, 100);
        
        // Tooltip compacto
        var toolTip = CreateCompactToolTip();
        toolTip.SetToolTip(button, tooltip);
        
        Controls.Add(button);
        return button;
    }
    
    /// <summary>
    /// Configurar event handlers
    /// </summary>
    private void SetupEventHandlers()
    {
        // KeyPreview lets the form see keys first even while a button has focus, so shortcuts work
        // after a click.
        KeyPreview = true;
        KeyDown += OnFormKeyDown;
    }
    
    /// <summary>
    /// Handler para teclas do formulário
    /// </summary>
    private void OnFormKeyDown(object? sender, KeyEventArgs e)
    {
        // Atalhos de ações
        if (e.Control)
        {
            // Only Z, Y, S and C are handled with Ctrl; any other Ctrl combination is ignored
            // here.
            switch (e.KeyCode)
            {
                case Keys.Z:
                    OnUndoRequested?.Invoke();
                    break;
                case Keys.Y:
                    OnRedoRequested?.Invoke();
                    break;
                // Ctrl+S and Ctrl+C mirror their buttons: action first, then close.
                case Keys.S:
                    OnSaveRequested?.Invoke();
                    OnCloseRequested?.Invoke();
                    break;
                case Keys.C:
                    OnCopyRequested?.Invoke();
                    OnCloseRequested?.Invoke();
                    break;
            }
        }
        else
        {
            // Without Ctrl, only Escape and R act, so R (with or without Shift or Alt) triggers
            // recapture; the Top toolbar maps the same R key to Rectangle.
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    OnCloseRequested?.Invoke();
                    break;
                case Keys.R:
                    OnRecaptureRequested?.Invoke();
                    break;
            }
        }
    }
    
    /// <summary>
    /// Posicionar toolbar ao lado direito de uma janela pai
    /// </summary>
    public void PositionRelativeTo(Form? parentForm, int offsetX = 10)
    {
        // A null parent leaves the current Location unchanged.
        if (parentForm == null) return;
        
        // Calcular posição ao lado direito do parent
        var x = parentForm.Right + offsetX;
        
        // Centralizar verticalmente com o parent
        var y = parentForm.Top + (parentForm.Height - Height) / 2;
        
        Location = new Point(x, y);
        
        Console.WriteLine($"⚡ RightToolbar posicionada em: ({x}, {y})");
    }
    
    /// <summary>
    /// Atualizar estado dos botões (como Undo/Redo que têm enable/disable)
    /// </summary>
    public void UpdateButtonStates(bool canUndo, bool canRedo)
    {
        // Enabled alone does not change a flat button's BackColor, so the darker colour below
        // marks the disabled state.
        _btnUndo.Enabled = canUndo;
        _btnRedo.Enabled = canRedo;
        
        // Visual para botões desabilitados
        _btnUndo.BackColor = canUndo ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
        _btnRedo.BackColor = canRedo ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
    }
    
    private ToolTip CreateCompactToolTip()
    {
        // Each call builds a fresh ToolTip with the same short delays and dark colours.
        var toolTip = new ToolTip
        {
            AutoPopDelay = 2500,   // 2.5s - duração reduzida
            InitialDelay = 600,    // 600ms - resposta mais rápida
            ReshowDelay = 100,     // 100ms - reaparecimento rápido
            ShowAlways = true,
            IsBalloon = false,     // Modo compacto, sem balão
            BackColor = Color.FromArgb(32, 32, 32),     // Fundo escuro compacto
            ForeColor = Color.FromArgb(220, 220, 220),  // Texto claro
            UseAnimation = false,   // Sem animação para ser mais rápido
            UseFading = false      // Sem fade para ser mais compacto
        };
        // Sem container, só a toolbar o libera: junto com ela
        Disposed += (_, _) => toolTip.Dispose();
        return toolTip;
    }
}
