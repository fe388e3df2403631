/*
 * A GraphicButton subtype with no added behaviour. Menu click handlers cast their senders to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.IS02
{
    public class SubMenuButton : GraphicButton
    {
        public SubMenuButton()
        {
        }
    }
}
