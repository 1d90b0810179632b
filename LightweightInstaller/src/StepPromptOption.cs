namespace LightweightInstaller
{
    /// <summary>
    /// Offers an optional step; unticking it keeps the step from running.
    /// </summary>
    class StepPromptOption : PromptOption
    {
        readonly IStep _step;

        public StepPromptOption(IStep step)
        {
            _step = step;
        }

        public override string Description => _step.Description;

        public override bool Enabled
        {
            get => _step.Enabled;
            set => _step.Enabled = value;
        }
    }
}
