// Stand-in for the annotation application's window, which the tray program opens in drawing or
// whiteboard mode. The annotation application itself can't be had here: this plain window only
// lets the program's code run.
using System.Windows;

namespace com.dormetro.Annotator
{
    public enum AnnotatorMode { Drawing, Whiteboard }

    public enum MenuTool { ScreenRecord, VirtualKeyboard }

    public class MainMenu
    {
        public AnnotatorMode mode { get; set; }
    }

    public class MainWindow : Window
    {
        public MainMenu mainMenu = new MainMenu();

        public void toolClick(MenuTool tool)
        {
            Content = tool.ToString();
        }
    }
}
