/*
 * Shows a one-button error dialog saying there is not enough memory to start; no image is set and
 * nothing is returned.
 */
namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class NotEnoughtMemoryBox
    {
        public static void ShowOk()
        {
            new DialogBox
            {
                Title = "Failed to start Docker",
                Message = { Text = "Not enough memory to start Docker" },
                Description = "You are trying to start Docker but you don't have enough memory.\nFree some memory or change your settings."
            }.ShowOk();
        }
    }
}
