using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using System.Windows.Resources;
using Microsoft.Phone.Shell;
namespace text2
{
	public partial class Page1 : PhoneApplicationPage
	{
        /// <summary>
        /// Marks the tap as handled so that handlers on ancestor elements are not run for it; the
        /// constructor only loads the XAML layout.
        /// </summary>
        private void tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;
        }
		// 构造函数
		public Page1()
		{
			InitializeComponent();

		}

	}
}
