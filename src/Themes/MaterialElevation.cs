namespace OCRNotesTray.Themes;

/// <summary>
/// Níveis de elevação para uso com os controles Material Design
/// </summary>
public enum MaterialElevation
{
    /// <summary>
    /// Nenhuma elevação (0dp)
    /// </summary>
    Level0 = 0,

    /// <summary>
    /// Elevação muito baixa (1dp) - cards em repouso, barras de ação
    /// </summary>
    Level1 = 1,

    /// <summary>
    /// Elevação baixa (2dp) - chips, botões elevados
    /// </summary>
    Level2 = 2,

    /// <summary>
    /// Elevação média-baixa (3dp) - cards em hover, botões de ação
    /// </summary>
    Level3 = 3,

    /// <summary>
    /// Elevação média (4dp) - menu suspensos, menu contextos
    /// </summary>
    Level4 = 4,

    /// <summary>
    /// Elevação média-alta (5dp) - cards em arraste
    /// </summary>
    Level5 = 5,

    /// <summary>
    /// Elevação alta (6dp) - FABs em hover, dropdowns
    /// </summary>
    Level6 = 6,

    /// <summary>
    /// Elevação média-alta (7dp) - menus expandidos
    /// </summary>
    Level7 = 7,

    /// <summary>
    /// Elevação alta (8dp) - tooltips, dialogs
    /// </summary>
    Level8 = 8,

    /// <summary>
    /// Muito alta (9dp) - navigation drawers
    /// </summary>
    Level9 = 9,

    /// <summary>
    /// Ultra alta (10dp) - caixa de diálogo expandida
    /// </summary>
    Level10 = 10,

    /// <summary>
    /// Ultra alta (11dp) - navegação por gestos
    /// </summary>
    Level11 = 11,

    /// <summary>
    /// Ultra alta (12dp) - FAB em repouso
    /// </summary>
    Level12 = 12,

    /// <summary>
    /// Elevação máxima (16dp) - bottom sheets, dialogs expandidos
    /// </summary>
    Level16 = 16,

    /// <summary>
    /// Elevação máxima (24dp) - toasts, sheets expandidas
    /// </summary>
    Level24 = 24
}
