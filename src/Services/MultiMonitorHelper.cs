using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Utilitário para gerenciar operações com múltiplos monitores
    /// </summary>
    public static class MultiMonitorHelper
    {
        /// <summary>
        /// Obtém o monitor que contém o ponto especificado
        /// </summary>
        /// <param name="point">Ponto para verificar</param>
        /// <returns>O monitor que contém o ponto, ou o monitor primário se não encontrar</returns>
        public static Screen GetScreenFromPoint(Point point)
        {
            // The match uses Bounds, which include the taskbar area. A point outside every
            // monitor, such as one in a gap between offset displays, maps to the primary screen.
            return Screen.AllScreens.FirstOrDefault(screen => screen.Bounds.Contains(point)) 
                   ?? Screen.PrimaryScreen;
        }

        /// <summary>
        /// Obtém o monitor onde está localizada a janela especificada
        /// </summary>
        /// <param name="window">Janela Form</param>
        /// <returns>O monitor onde está a janela</returns>
        public static Screen GetScreenFromWindow(Form window)
        {
            // A null window resolves to the primary screen instead of throwing.
            if (window == null) return Screen.PrimaryScreen;
            
            // The monitor is chosen from the window's centre point. Example: a window at
            // (1800,100) sized 400x300 has centre (2000,250), which lands on a second monitor
            // starting at x=1920 even though most of its left edge is on the first.
            var windowCenter = new Point(
                window.Left + window.Width / 2,
                window.Top + window.Height / 2
            );
            
            return GetScreenFromPoint(windowCenter);
        }

        /// <summary>
        /// Obtém o working area (área de trabalho) do monitor onde está a janela
        /// </summary>
        /// <param name="window">Janela</param>
        /// <returns>Retângulo da área de trabalho</returns>
        public static Rectangle GetWorkingAreaForWindow(Form window)
        {
            var screen = GetScreenFromWindow(window);
            return screen.WorkingArea;
        }

        /// <summary>
        /// Obtém o bounds completo do monitor onde está a janela
        /// </summary>
        /// <param name="window">Janela</param>
        /// <returns>Retângulo completo do monitor</returns>
        public static Rectangle GetBoundsForWindow(Form window)
        {
            var screen = GetScreenFromWindow(window);
            return screen.Bounds;
        }

        /// <summary>
        /// Obtém o monitor que contém a maior parte da janela
        /// </summary>
        /// <param name="window">Janela para verificar</param>
        /// <returns>O monitor com maior sobreposição, ou o monitor primário</returns>
        public static Screen GetPrimaryScreenForWindow(Form window)
        {
            // A null window resolves to the primary screen instead of throwing.
            if (window == null) return Screen.PrimaryScreen;
            
            // Verificar qual monitor contém a maior parte da janela
            var windowRect = new Rectangle(window.Left, window.Top, window.Width, window.Height);
            var primaryScreen = Screen.PrimaryScreen;
            // Starting at zero means a screen must overlap by a positive area to be chosen. A
            // window touching no screen returns the primary, and on equal overlap the first screen
            // in AllScreens wins.
            var maxOverlap = 0;
            
            foreach (var screen in Screen.AllScreens)
            {
                var overlap = Rectangle.Intersect(windowRect, screen.Bounds);
                // Rectangle.Intersect returns an empty rectangle when there is no overlap, so the
                // area is 0 and never negative.
                var overlapArea = overlap.Width * overlap.Height;
                
                if (overlapArea > maxOverlap)
                {
                    maxOverlap = overlapArea;
                    primaryScreen = screen;
                }
            }
            
            return primaryScreen;
        }

        /// <summary>
        /// Verifica se um ponto está dentro de algum monitor
        /// </summary>
        /// <param name="point">Ponto para verificar</param>
        /// <returns>True se o ponto estiver em algum monitor</returns>
        public static bool IsPointOnAnyScreen(Point point)
        {
            return Screen.AllScreens.Any(screen => screen.Bounds.Contains(point));
        }

        /// <summary>
        /// Centraliza uma janela no monitor onde ela está localizada
        /// </summary>
        /// <param name="window">Janela para centralizar</param>
        /// <param name="targetScreen">Monitor alvo (opcional, usa o monitor atual se não especificado)</param>
        public static void CenterWindowOnScreen(Form window, Screen? targetScreen = null)
        {
            if (window == null) return;
            
            var screen = targetScreen ?? GetScreenFromWindow(window);
            var workingArea = screen.WorkingArea;
            
            // Centring uses WorkingArea, so the taskbar is excluded. Example: working area
            // (0,0,1920,1040) and a window of 800x600 gives (560,220). A window larger than the
            // area gets a negative offset and its top-left edge goes off-screen.
            var x = workingArea.Left + (workingArea.Width - window.Width) / 2;
            var y = workingArea.Top + (workingArea.Height - window.Height) / 2;
            
            window.Location = new Point(x, y);
        }

        /// <summary>
        /// Garante que uma janela permaneça visível em algum monitor
        /// </summary>
        /// <param name="window">Janela para verificar</param>
        public static void EnsureWindowVisible(Form window)
        {
            if (window == null) return;
            
            // Verificar se a janela está completamente fora de todos os monitores
            var windowRect = new Rectangle(window.Left, window.Top, window.Width, window.Height);
            // Visibility is tested against WorkingArea, so a window lying only over the taskbar
            // counts as not visible. Any positive overlap, even a few pixels, counts as visible
            // and leaves the window where it is.
            var isVisible = Screen.AllScreens.Any(screen => 
                Rectangle.Intersect(windowRect, screen.WorkingArea).Width > 0 &&
                Rectangle.Intersect(windowRect, screen.WorkingArea).Height > 0);
            
            // Only a fully hidden window is moved, and it goes to the centre of the primary
            // screen, not the nearest one.
            if (!isVisible)
            {
                // Mover para o monitor primário no centro
                CenterWindowOnScreen(window, Screen.PrimaryScreen);
            }
        }

        /// <summary>
        /// Obtém informações sobre todos os monitores
        /// </summary>
        /// <returns>String com informações dos monitores</returns>
        public static string GetMonitorInfo()
        {
            // Screen.AllScreens is read on every access. The count and the per-index reads come
            // from separate queries.
            var info = $"Monitores detectados: {Screen.AllScreens.Length}\n";
            
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                var screen = Screen.AllScreens[i];
                // Monitors are numbered from 1 for display, while the index into AllScreens starts
                // at 0.
                info += $"Monitor {i + 1}:\n";
                info += $"  Bounds: {screen.Bounds}\n";
                info += $"  WorkingArea: {screen.WorkingArea}\n";
                info += $"  Primary: {screen.Primary}\n";
                info += $"  DeviceName: {screen.DeviceName}\n\n";
            }
            
            return info;
        }
    }
} 
