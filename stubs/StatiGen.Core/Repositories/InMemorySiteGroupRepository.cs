// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
using System.Collections.Concurrent;
using StatiGen.Core.Models.Data;

namespace StatiGen.Core.Repositories;

public class InMemorySiteGroupRepository : ISiteGroupRepository
{
    private readonly ConcurrentDictionary<int, SiteGroup> _groups = new();

    public SiteGroup? GetById(int id) => _groups.TryGetValue(id, out var group) ? group : null;

    public void Save(SiteGroup group) => _groups[group.Id] = group;
}
