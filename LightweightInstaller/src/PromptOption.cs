namespace LightweightInstaller
{
    /// <summary>
    /// A choice offered to the user before installing; the window binds a check box to each.
    /// </summary>
    public abstract class PromptOption
    {
        public abstract string Description { get; }
        public abstract bool Enabled { get; set; }
    }
}
