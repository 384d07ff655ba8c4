using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;

namespace OCRNotesTray.Themes;

/// <summary>
/// Tipos de easing para animações
/// </summary>
public enum AnimationEasingType
{
    /// <summary>
    /// Linear - velocidade constante
    /// </summary>
    Linear,

    /// <summary>
    /// Ease In - começa lento, acelera
    /// </summary>
    EaseIn,

    /// <summary>
    /// Ease Out - começa rápido, desacelera
    /// </summary>
    EaseOut,

    /// <summary>
    /// Ease In Out - começa lento, acelera e termina lento
    /// </summary>
    EaseInOut
}
