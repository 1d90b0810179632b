// Stand-in for the Windows Runtime's Windows.Data.Json.IJsonValue (called members only).
namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        JsonObject GetObject();
    }
}
