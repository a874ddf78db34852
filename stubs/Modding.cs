// Stand-in for the game's modding API.
namespace Railroader.Modding;

public interface IModEntryPoint
{
    void OnModLoad(IModContext context);
    void OnModUnload();
}

public interface IWorldLifecycle
{
    void OnWorldLoad();
    void OnWorldUnload();
}

public interface IModContext
{
    IModLogger Log { get; }
}

public interface IModLogger
{
    void Info(string message);
    void Warning(string message);
}
