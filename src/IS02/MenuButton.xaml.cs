/*
 * A GraphicButton with no background brush and a HasTriangleIcon flag. The flag is a dependency
 * property, so styles and bindings can read it, and it defaults to false.
 */
using com.dormetro;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.IS02
{
    public class MenuButton : GraphicButton
    {
        public static readonly DependencyProperty HasTriangleIconProperty =
            DependencyProperty.Register("HasTriangleIcon", typeof(bool), typeof(MenuButton));

        public MenuButton()
        {
            this.Background = null;
        }

        public bool HasTriangleIcon
        {
            set
            {
                SetValue(HasTriangleIconProperty, value);
            }
            get
            {
                return (bool)GetValue(HasTriangleIconProperty);
            }
        }
    }
}
