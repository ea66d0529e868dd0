/*
 * Page whose code-behind only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace text2
{
    public partial class ShopItem : PhoneApplicationPage
    {
        public ShopItem()
        {
            InitializeComponent();
        }
    }
}
