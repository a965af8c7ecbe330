/*
 * Entry point that runs RunUninstall when the first argument is exactly "uninstall" and RunInstall
 * otherwise, including when there are no arguments.
 */
using System;

namespace Privivia.Driver.Installer
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var installer = new Installer();

            var install = true;

            // Equals is case-sensitive, so "Uninstall" still installs, and any arguments after the
            // first are ignored.
            if (args.Length != 0 && args[0].Equals("uninstall"))
            {
                install = false;
            }

            if (install)
            {
                installer.RunInstall();
            }
            else
            {
                installer.RunUninstall();
            }
        }

    }
}
