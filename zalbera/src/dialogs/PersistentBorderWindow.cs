/*
 * Draws a yellow outline around a video source's on-screen bounds, using a borderless,
 * transparent, topmost window. Showing first closes any current outline, skips extended sources,
 * then copies the bounds, scales the thickness by DPI, builds and shows the window, and hands
 * focus back to the main window. The private fields carry the geometry from the show call into
 * window creation. Both public calls log exceptions instead of throwing.
 */
namespace zalbera.dialogs
{
    using services.properties;
    using System.Windows;
    using System.Windows.Media;
    using Crestron.Zalbera.Common.Impl.Logger;

    public class PersistentBorderWindow
    {
        private static readonly string Tag = "zalbera.Persistent.Border";
        /// <summary>
        /// Base border width at 96 DPI, multiplied by the DPI factor at show time.
        /// </summary>
        private const double ThicknessSize = 1;

        private int BorderWidth { get; set; }
        private int BorderHeight { get; set; }
        private double BorderThickness { get; set; }
        private SolidColorBrush BorderBrush { get; set; }
        private SolidColorBrush BackgroundBrush { get; set; }
        private int BorderLeft { get; set; }
        private int BorderTop { get; set; }
        private Window BorderWindow { get; set; }

        public PersistentBorderWindow() 
        {
            BorderBrush = new SolidColorBrush(Colors.Yellow);
            // Frozen brushes are read-only and can be shared without change notifications.
            BorderBrush.Freeze();

            BackgroundBrush = new SolidColorBrush(Colors.Transparent);
            BackgroundBrush.Freeze();
        }

        /// <summary>
        /// Only builds the window; it reads the bounds and thickness fields, so they must be set
        /// before this runs, and showing is left to the caller.
        /// </summary>
        private void CreatePersistentBorderWindow()
        {
            Log.Info(Tag, "CreatePersistentBorderWindow");

            BorderWindow = new Window
            {
                Width = BorderWidth,
                Height = BorderHeight,
                Left = BorderLeft,
                Top = BorderTop
            };

            BorderWindow.WindowStyle = WindowStyle.None;
            BorderWindow.Topmost = true;
            // WPF allows transparency only with WindowStyle None, which is set just above.
            BorderWindow.AllowsTransparency = true;
            BorderWindow.BorderThickness = new Thickness(BorderThickness); 
            BorderWindow.Background = BackgroundBrush;
            BorderWindow.BorderBrush = BorderBrush;
            BorderWindow.ShowInTaskbar = false;
        }

        public void ClosePersistentBorderWindow()
        {
            Log.Info(Tag, "ClosePersistentBorderWindow");

            try
            {
                // The null check and reset mean a second close does nothing, and the next show
                // builds a new window.
                if (BorderWindow != null)
                {
                    BorderWindow.Close();
                    BorderWindow = null;
                }
            }
            catch (System.Exception e)
            {
                Log.Error(Tag, string.Format("ClosePersistentBorderWindow: EXCEPTION  {0}", e));
            }
        }

        public void ShowPersistentBorderWindow(VideoSourceViewModel source)
        {
            Log.Info(Tag, "ShowPersistentBorderWindow");

            // A null source returns before the close below, so any outline already shown stays on
            // screen.
            if (source == null) return;

            try
            {
                if (BorderWindow != null)
                {
                    ClosePersistentBorderWindow();
                }

                // By this point any earlier outline is closed, so an extended source ends up with
                // no border at all.
                if (source.IsExtended)
                {
                    Log.Info(Tag, "ShowPersistentBorderWindow: extended video source");
                    return;
                }

                BorderLeft = source.ShowBounds.Left;
                BorderTop = source.ShowBounds.Top;
                BorderWidth = source.ShowBounds.Width;
                BorderHeight = source.ShowBounds.Height;

                // For example, a Dpi.Width of 192 gives a factor of 2 and a border 2 units thick.
                double dpiFactor = source.Dpi.Width / 96;
                BorderThickness = ThicknessSize * dpiFactor;

                Log.Info(Tag, $"ShowPersistentBorderWindow: Left = {BorderLeft}, Top = {BorderTop}, " +
                              $"Width = {BorderWidth}, Height = {BorderHeight}, scale factor = {dpiFactor}, video source = {source.Id}");

                CreatePersistentBorderWindow();
                BorderWindow.Show();
                // Showing the new window activates it, so the main window is activated again to
                // take focus back.
                Application.Current.MainWindow.Activate();
            }
            catch (System.Exception e)
            {
                Log.Error(Tag, $"ShowPersistentBorderWindow: EXCEPTION  {e}");
            }
        }

     }
}
