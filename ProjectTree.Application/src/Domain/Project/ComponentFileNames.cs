/*
 * Pairs a component's file names with the name the component is known by. Equality compares the
 * file names only, not ComponentName.
 */
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

public class ComponentFileNames : ValueObject<ComponentFileNames>
{
    private readonly FileNames _value;

    public string ComponentName { get; }

    private protected ComponentFileNames(FileNames fileNames, string componentName)
    {
        ComponentName = componentName ?? throw new ArgumentNullException(nameof(componentName));
        _value        = fileNames;
    }

    /// <summary>
    /// Names that differ produce a DifferentComponentFileNames. Otherwise the shared name without
    /// extension becomes ComponentName.
    /// </summary>
    private static ComponentFileNames From(FileNames fileNames) =>
        fileNames.IsDifferentNames
            ? new DifferentComponentFileNames(fileNames)
            : new ComponentFileNames(fileNames, fileNames.FileNameWithoutExtension);

    internal static ComponentFileNames From(SingleFileName fileName) => From(new FileNames(FList.Empty.Add(fileName)));

    internal static ComponentFileNames From(IEnumerable<string> collection) =>
        From(new FileNames(collection
            .Select(item => new SingleFileName(item))
            .ToFList()));

    /// <summary>
    /// Groups names by the predicate. If none fail, all go through From. Otherwise
    /// InvalidComponentFileNames receives the passing names, or an empty list if none pass, and the
    /// failing ones; for example, a predicate accepting only "a" over ["a","b"] gives valid [a] and
    /// invalid [b].
    /// </summary>
    internal static ComponentFileNames ByCondition(FList<string> fileNames, Func<string, bool> predicate)
    {
        var data = fileNames
            .GroupBy(predicate)
            .ToDictionary(item => item.Key, item => item.Select(v => new SingleFileName(v)).ToFList());

        return !data.TryGetValue(false, out var invalidNames)
                   ? From(fileNames)
                   : InvalidComponentFileNames.From(
                       data.GetValueOrDefault(true, FList<SingleFileName>.Empty),
                       invalidNames);
    }

    internal FList<string> GetFileNames() => _value.Value.Select(item => item.Value);

    internal FList<string> GetRelativeFileNames(string path) => _value.GetRelativeFileNames(path);

    public static ComponentFileNames Empty() => new(FileNames.Empty, string.Empty);

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return _value;
    }

    public override string ToString() => $"{GetType().Name} [Value={_value}, ConmponentName={ComponentName}]";
}
