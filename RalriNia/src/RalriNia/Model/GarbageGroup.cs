using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Services;
using RalriNia.Model.Garbage;
using Newtonsoft.Json;

namespace RalriNia.Model;

public class GarbageGroup : GarbageBase
{
    /// <summary>
    /// Only checked or indeterminate apps add to the size and checked counts, while CountItems sums
    /// every app.
    /// </summary>
    public override long TotalSize => GarbageApp.Sum(app => app.IsCheckedOrNull() ? app.TotalSize : 0);

    public override long CountIsCheckedOrNullItems => GarbageApp.Sum(app => app.IsCheckedOrNull() ? app.CountIsCheckedOrNullItems : 0);

    public override long CountItems => GarbageApp.Sum(app => app.CountItems);

    /// <summary>
    /// code - code by Garbage category  (SAVED, INFO...)
    /// app - list apps in category
    /// </summary>
    public List<GarbageApp> GarbageApp { get; set; } = new();
    public List<Type> types { get; set; }

    /// <summary>
    /// Listed on the settings page, where the groups that Smart Scan runs are chosen.
    /// </summary>
    public bool IsShowInSettings { get; set; }

    public override List<GarbageBase> GetChild => GarbageApp.Cast<GarbageBase>().ToList();
}

/// <summary>
/// Services for working with methods and queries to save results
/// </summary>
public class GarbageDirectoryService
{
    public GarbageResult garbageResult;
    /// <summary>
    /// variable for know, when just need for calculate size className ( CheckGarbage )
    /// </summary>
    public bool IsCheckingCanDelete;

    private GarbageDirectory _directory = new GarbageDirectory();

    public GarbageDirectoryService(GarbageResult garbageResult, bool IsCheckingCanDelete = false)
    {
        this.garbageResult = garbageResult;
        this.IsCheckingCanDelete = IsCheckingCanDelete;
        // Replaces the field-initialised directory, so GetModel never returns null.
        _directory = new GarbageDirectory()
        {
            Name = "ProxyFolder"
        };
    }

    /// <summary>
    /// Add items to directory
    /// </summary>
    /// <param name="file"></param>
    public void AddItem(GarbageFile file)
    {
        _directory.Items.Add(file);
    }

    public void AssignNewItems(List<GarbageFile> files)
    {
        // Stores the caller's list itself, so later changes to that list show in the model.
        _directory.Items = files;
    }

    /// <summary>
    /// Main method for save result
    /// </summary>
    /// <returns>Return result in Controller in garbageResult.garbageItems</returns>
    public GarbageDirectory GetModel() => _directory;
}
