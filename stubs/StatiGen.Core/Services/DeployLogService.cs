// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
namespace StatiGen.Core.Services;

/// <summary>
/// Keeps each deploy's lines in memory; SaveLogs writes out the lines not yet saved to the deploy's
/// saved log, which GetSavedLogs reads back.
/// </summary>
public class DeployLogService : IDeployLogService
{
    private readonly Dictionary<int, List<string>> _pending = new();
    private readonly Dictionary<int, List<string>> _saved = new();

    public void Information(int deployId, string message) => Add(deployId, "Information: " + message);

    public void Error(int deployId, string message) => Add(deployId, "Error: " + message);

    public void SaveLogs(int deployId)
    {
        lock (_saved)
        {
            if (_pending.Remove(deployId, out var lines))
            {
                Lines(_saved, deployId).AddRange(lines);
            }
        }
    }

    public List<string> GetSavedLogs(int deployId)
    {
        lock (_saved)
        {
            return Lines(_saved, deployId).ToList();
        }
    }

    private void Add(int deployId, string line)
    {
        lock (_saved)
        {
            Lines(_pending, deployId).Add(line);
        }
    }

    private static List<string> Lines(Dictionary<int, List<string>> logs, int deployId)
    {
        if (!logs.TryGetValue(deployId, out var lines))
        {
            logs[deployId] = lines = new List<string>();
        }

        return lines;
    }
}
