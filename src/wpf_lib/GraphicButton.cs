/*
 * Builds its template in code: a horizontal panel holding an Image bound to the Image property,
 * followed by the button's content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace com.dormetro
{
    /// <summary>
    /// A button that shows its Image beside its content.
    /// </summary>
    public class GraphicButton : Button
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(GraphicButton));

        public GraphicButton()
        {
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            // TemplateBinding follows the button's Image property, so setting Image later still
            // updates the picture.
            image.SetValue(System.Windows.Controls.Image.SourceProperty, new TemplateBindingExtension(ImageProperty));
            // Shows the picture at its own size, so a large image widens the button.
            image.SetValue(System.Windows.Controls.Image.StretchProperty, Stretch.None);

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            // The panel draws the button's Background, as the template replaces the default button
            // chrome.
            panel.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            panel.AppendChild(image);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            // Set in the constructor, so each instance gets this template.
            Template = new ControlTemplate(typeof(GraphicButton)) { VisualTree = panel };
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
