/*
 * Code-behind for the top page of motor selection.
 */
using System.Windows.Controls;

namespace MotorSupport.MotorSelect
{
	/// <summary>
	/// MotorSelectPageTop.xaml の相互作用ロジック
	/// </summary>
	public partial class MotorSelectPageTop : Page
	{
		public MotorSelectPageTop()
		{
			InitializeComponent();
		}
	}
}
