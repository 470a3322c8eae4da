using System.Windows;
using Common.Config;
using Common.Data.SQLite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Dialogs;
using Seldavex.MvvmTools.Services;

namespace Suite
{
    /// <summary>The program's start: registers the suite's services and shows the main window.</summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var configuration = new Configuration();
            SeldavexServiceProvider.Register<IConfiguration>(configuration);
            SeldavexServiceProvider.Register<IDialogService>(new DialogService());
            var database = new SQLiteDatabase();
            database.Connect();
            SeldavexServiceProvider.Register<IDatabase>(database);
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SeldavexServiceProvider.ResolveOrDefault<IDatabase>()?.Dispose();
            base.OnExit(e);
        }
    }
}
