using System;
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Models;

namespace OCRNotesTray.Forms.FloatingToolbars;

/// <summary>
/// Toolbar flutuante do topo apenas para ferramentas de desenho
/// </summary>
public class TopToolbarForm : Form
{
    /// <summary>
    /// Tool buttons in one row; exactly one is highlighted as the current tool.
    /// </summary>
    private Button _btnPen = null!;
    private Button _btnHighlighter = null!;
    private Button _btnEraser = null!;
    private Button _btnText = null!;
    private Button _btnArrow = null!;
    private Button _btnRectangle = null!;
    private Button _btnCircle = null!;
    
    /// <summary>
    /// Set by SelectTool; read nowhere in this class.
    /// </summary>
    private DrawingTool _currentTool = DrawingTool.Pen;
    
    // Eventos
    public event Action<DrawingTool>? OnToolSelected;
    public event Action<Keys>? OnKeyPressed;
    
    public TopToolbarForm()
    {
        InitializeFloatingToolbar();
        CreateToolButtons();
        SetupEventHandlers();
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
        
        // Tamanho da toolbar
        Size = new Size(300, 42); // 7 ícones de 32px + espaçamento
        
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
        
        Console.WriteLine("🔧 TopToolbarForm: Toolbar flutuante criada");
    }
    
    /// <summary>
    /// Criar apenas botões de ferramentas de desenho
    /// </summary>
    private void CreateToolButtons()
    {
        var buttonSize = new Size(32, 32);
        var spacing = 5;
        var startX = 5;
        // startY 5 with 32px buttons leaves 5px below in the 42px height.
        var startY = 5;
        
        // Ferramentas de Desenho (sem separador, com padding igual)
        _btnPen = CreateToolButton("✏️", "Caneta (P)", startX, startY, buttonSize, DrawingTool.Pen);
        startX += buttonSize.Width + spacing;
        _btnHighlighter = CreateToolButton("🖍️", "Marca-texto (H)", startX, startY, buttonSize, DrawingTool.Highlighter);
        startX += buttonSize.Width + spacing;
        _btnEraser = CreateToolButton("🧹", "Borracha (E)", startX, startY, buttonSize, DrawingTool.Eraser);
        startX += buttonSize.Width + spacing;
        _btnText = CreateToolButton("T", "Texto (T)", startX, startY, buttonSize, DrawingTool.Text);
        // Doubling the gap to 10px visually separates freehand tools from shape tools.
        startX += buttonSize.Width + (spacing * 2); // Espaçamento maior para separar grupos
        
        // Ferramentas de Forma
        _btnArrow = CreateToolButton("→", "Seta (A)", startX, startY, buttonSize, DrawingTool.Arrow);
        startX += buttonSize.Width + spacing;
        _btnRectangle = CreateToolButton("▭", "Retângulo (R)", startX, startY, buttonSize, DrawingTool.Rectangle);
        startX += buttonSize.Width + spacing;
        _btnCircle = CreateToolButton("○", "Círculo (C)", startX, startY, buttonSize, DrawingTool.Circle);
        
        // Definir ferramenta padrão
        SelectTool(DrawingTool.Pen);
        
        Console.WriteLine("🔧 TopToolbarForm: 7 ferramentas criadas");
    }
    
    /// <summary>
    /// Criar botão de ferramenta
    /// </summary>
    private Button CreateToolButton(string text, string tooltip, int x, int y, Size size, DrawingTool tool)
    {
        var button = new Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = size,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(80, 80, 80),
            ForeColor = Color.White,
            Font = new Font("Segoe UI Emoji", 12, FontStyle.Bold),
            Tag = tool
        };
        
        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(100, 100, 100);
        
        // Tooltip compacto
        var toolTip = CreateCompactToolTip();
        toolTip.SetToolTip(button, tooltip);
        
        button.Click += OnToolButtonClick;
        Controls.Add(button);
        
        return button;
    }
    
    /// <summary>
    /// Configurar event handlers
    /// </summary>
    private void SetupEventHandlers()
    {
        // KeyPreview routes keys here first even when a button has focus.
        KeyPreview = true;
        KeyDown += OnFormKeyDown;
    }
    
    /// <summary>
    /// Handler para clique em botão de ferramenta
    /// </summary>
    private void OnToolButtonClick(object? sender, EventArgs e)
    {
        if (sender is Button button && button.Tag is DrawingTool tool)
        {
            SelectTool(tool);
            OnToolSelected?.Invoke(tool);
        }
    }
    
    /// <summary>
    /// Selecionar ferramenta
    /// </summary>
    public void SelectTool(DrawingTool tool)
    {
        // Every Button in Controls is reset first, so only the chosen one stays highlighted.
        _currentTool = tool;
        
        // Atualizar visual dos botões
        foreach (Control control in Controls)
        {
            if (control is Button button)
            {
                button.BackColor = Color.FromArgb(80, 80, 80);
            }
        }
        
        // Destacar ferramenta selecionada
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
    
    /// <summary>
    /// Handler para teclas do formulário
    /// </summary>
    private void OnFormKeyDown(object? sender, KeyEventArgs e)
    {
        // Atalhos de ferramentas (Ctrl+letra são atalhos do form principal)
        var tool = e.Control ? null : e.KeyCode switch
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
        
        // Keys that are not tool shortcuts skip selection but are still forwarded below.
        if (tool.HasValue)
        {
            SelectTool(tool.Value);
            OnToolSelected?.Invoke(tool.Value);
        }
        
        // Repassar evento, com os modificadores, para o form principal tratar outras teclas
        OnKeyPressed?.Invoke(e.KeyData);
    }
    
    /// <summary>
    /// Posicionar toolbar relativo a uma janela pai
    /// </summary>
    public void PositionRelativeTo(Form? parentForm, int offsetY = -55)
    {
        // A null parent leaves the current Location unchanged.
        if (parentForm == null) return;
        
        // Centralizar horizontalmente com o parent
        var x = parentForm.Left + (parentForm.Width - Width) / 2;
        // The default -55 puts the 42px bar 13px above the parent's top edge.
        var y = parentForm.Top + offsetY;
        
        Location = new Point(x, y);
        
        Console.WriteLine($"🔧 TopToolbar posicionada em: ({x}, {y})");
    }
    
    private ToolTip CreateCompactToolTip()
    {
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
