using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Forms;

namespace OCRNotesTray.Themes;

/// <summary>
/// Tipos de efeitos de hover para elementos da UI
/// </summary>
public enum HoverEffectType
{
    /// <summary>
    /// Sem efeito de hover
    /// </summary>
    None,

    /// <summary>
    /// Efeito suave de transição
    /// </summary>
    Smooth,

    /// <summary>
    /// Efeito sutil com pouca alteração
    /// </summary>
    Subtle,

    /// <summary>
    /// Efeito vibrante com alta visibilidade
    /// </summary>
    Vibrant,

    /// <summary>
    /// Efeito de brilho/glow
    /// </summary>
    Glow,

    /// <summary>
    /// Efeito de destaque/highlight
    /// </summary>
    Highlight,

    /// <summary>
    /// Efeito de ondulação
    /// </summary>
    Wave,

    /// <summary>
    /// Efeito de ripple como Material Design
    /// </summary>
    Ripple
}
