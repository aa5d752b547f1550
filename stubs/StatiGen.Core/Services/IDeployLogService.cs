// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
namespace StatiGen.Core.Services;

public interface IDeployLogService
{
    void Information(int deployId, string message);
    void Error(int deployId, string message);
    void SaveLogs(int deployId);
}
