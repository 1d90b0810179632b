/*
 * The engine a request targets; Actions sends it as its name, "Linux" or "Windows".
 */
namespace Docker.Core
{
    public enum ContainerEngineMode
    {
        Linux,
        Windows
    }
}
