/*
 * The program's WPF application: it runs the AppBootstrapper at startup and shuts the
 * bootstrapper's services down on exit.
 */
using System.Windows;

namespace Privivia.ObdeRex
{
	public partial class App
	{
		private readonly AppBootstrapper _bootstrapper = new AppBootstrapper();

		private async void OnStartup(object sender, StartupEventArgs e)
		{
			await _bootstrapper.Start();
		}

		private void OnExit(object sender, ExitEventArgs e)
		{
			_bootstrapper.Stop();
		}
	}
}
