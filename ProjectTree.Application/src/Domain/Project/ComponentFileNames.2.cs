/*
 * Wraps a set of file names with a component name and chooses the subtype at creation: differing
 * names, invalid names, or the plain type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        _value = fileNames;
    }
    
    /// <summary>
    /// When the names do not differ, the component name comes from FileNameWithoutExtension.
    /// </summary>
    internal static ComponentFileNames From(FileNames fileNames)
    {
        return fileNames.IsDifferentNames
            ? new DifferentComponentFileNames(fileNames)
            : new ComponentFileNames(fileNames, fileNames.FileNameWithoutExtension);
    }
    
    internal static ComponentFileNames From(SingleFileName fileName)
    {
        return From(new FileNames(FList<SingleFileName>.Empty.Add(fileName)));
    }
    
    internal static ComponentFileNames From(IEnumerable<string> collection)
    {
        return From(new FileNames(collection.Select(item => new SingleFileName(item)).ToFList()));
    }

    /// <summary>
    /// Groups names by the predicate result. Any failing name yields InvalidComponentFileNames with
    /// the passing list (or empty) and the failing list. For ["a.x","b.y"] and a predicate
    /// accepting ".x" names, valid is [a.x] and invalid is [b.y]. With no failures, the strings go
    /// through the IEnumerable overload.
    /// </summary>
    internal static ComponentFileNames ByCondition(FList<string> fileNames, Func<string, bool> predicate)
    {
        var groupingRes = fileNames.GroupBy(predicate).ToDictionary(item => item.Key, 
            item => item.Select(v => new SingleFileName(v)).ToFList());
            
        return groupingRes.TryGetValue(false, out var invalidFileNames)
            ? InvalidComponentFileNames.From(groupingRes.GetValueOrDefault(true, FList<SingleFileName>.Empty), invalidFileNames)
            : From(fileNames);
    }
    
    internal FList<string> GetFileNames()
    {
        return _value.Value.Select(item => item.Value);
    }

    internal FList<string> GetRelativeFileNames(string path)
    {
        return _value.GetRelativeFileNames(path);
    }
    
    public static ComponentFileNames Empty()
    {
        return new ComponentFileNames(FileNames.Empty, string.Empty);
    }
    
    /// <summary>
    /// ComponentName is excluded, so equal file names compare equal whatever the name.
    /// </summary>
    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return _value;
    }

    public override string ToString()
    {
        return $"{GetType().Name} [Value={_value}, ConmponentName={ComponentName}]";
    }
}
