// Stand-in for the Windows Runtime's Windows.Foundation.TypedEventHandler (called members only).
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
