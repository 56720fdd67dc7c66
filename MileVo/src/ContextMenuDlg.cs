using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MileVo
{
    /// <summary>
    /// The profile menu: a borderless window at a screen point with one button per entry. A
    /// click is handed on to buttonClick before the window closes; losing activation closes it
    /// too, and ContextMenuClosed is raised once it has closed.
    /// </summary>
    public class ContextMenuDlg : Window
    {
        public delegate void ContextMenuClosedEvent(object sender);
        public event ContextMenuClosedEvent ContextMenuClosed;
        public event RoutedEventHandler buttonClick;

        public object contextParam;

        private bool isClosing = false;

        public ContextMenuDlg(Point point, List<ContextMenuParam> menuParams, object sender, int buttonHeight)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = point.X;
            Top = point.Y;
            Height = buttonHeight;
            SizeToContent = SizeToContent.Width;

            UniformGrid grid = new UniformGrid() { Columns = 1 };
            foreach (ContextMenuParam param in menuParams)
            {
                Button btn = new Button();
                btn.Content = param.text;
                btn.IsEnabled = param.isEnabled;
                btn.Tag = new MutiParam(param.id, param.context);
                btn.Click += Button_Click;
                grid.Children.Add(btn);
            }
            Content = grid;

            Deactivated += (s, e) => CloseMenu();
            Closing += (s, e) => isClosing = true;
            Closed += (s, e) => ContextMenuClosed?.Invoke(this);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            buttonClick?.Invoke(sender, e);
            CloseMenu();
        }

        private void CloseMenu()
        {
            if (!isClosing)
            {
                Close();
            }
        }
    }
}
