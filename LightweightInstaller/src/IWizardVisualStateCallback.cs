using System.Collections.Generic;

namespace LightweightInstaller
{
    /// <summary>
    /// What a workflow shows the user through the wizard window.
    /// </summary>
    public interface IWizardVisualStateCallback
    {
        void SetPromptForPackages();
        void SetFailureMessage(string version, string title, string details);

        /// <summary>
        /// exePath is the installed program the user may start; null when there is none.
        /// </summary>
        void SetSuccessMessage(string version, string message, string exePath);
        bool AskForConfirmation(string message, string title);
        void SetProgressState(WizardProgress progress);
        void Hide();
        void CloseWithoutConfirm();
        void SetPromptOptions(List<PromptOption> options);
    }
}
