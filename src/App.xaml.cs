using System.Windows;

namespace MelveRen {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App:Application {
	}
}
