namespace Common.Interfaces.Dialogs
{
    /// <summary>The program's message boxes and windows; the start registers one.</summary>
    public interface IDialogService
    {
        void ErrorMessageBox(string message);

        void WarningMessageBox(string message);

        bool QuestionMessageBox(string message);

        void CloseWindow(object viewModel);
    }
}
