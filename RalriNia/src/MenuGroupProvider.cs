/*
 * Builds the menu model for a cleaner application: lists of groups for garbage scanning, uninstall
 * management and file classification, one main menu item, and recommendation settings. Each group
 * is filled in an object initializer whose names, icon sizes, tags and flags come from Module.fh,
 * fi, fj, fk and fl calls with fixed integer arguments; titles and descriptions, where present,
 * pass those results through LocService.GetString. GetGroupsByCategory calls the other builders
 * and combines their results into one dictionary keyed by category text, filtering the garbage
 * groups on Tag. Every method allocates new lists and objects on each call, so callers never share
 * a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Shared.Model.Base;
using Shared.Model;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;
using Shared.Model.Files.Duplicates;
using Shared.Model.ComponentModel;
using Shared.Model.Uninstaller;

/// <summary>
/// The class declares no fields, so its methods share no state and can be called in any order or
/// repeatedly.
/// </summary>
public class MenuGroupProvider
{
    #region --> 垃圾扫描

    /// <summary>
    /// Builds nine garbage-scan groups, and callers see them in the order they are added here. Each
    /// types list holds cleaner classes as Type objects, not instances, and the first two groups
    /// get empty lists. Each boolean flag compares an int result with zero, so any nonzero value
    /// means true.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<IGroup> GetGarbageGroups()
    {
        var gList = new List<IGroup>();

        // Name is stored exactly as the Module call returns it. TitleName and Description are
        // first passed through LocService.GetString, so only those two come from LocService.
        var group1 = new GarbageGroup
        {
            //清理临时文件
            Name = Module.fh<string>(990761557),
            TitleName = LocService.GetString(Module.fk<string>(-093183123)),
            Description = LocService.GetString(Module.fl<string>(1090018807)),
            Icon = new MenuIcon { Name = Module.fk<string>(811485151), Width = Module.fj<int>(-1054492354), Height = Module.fh<int>(-599877966) },
            HoverIcon = new MenuIcon { Name = Module.fh<string>(1936083055), Width = Module.fl<int>(-1445462171), Height = Module.fl<int>(-1445462171) },
            IsShowInSettings = Module.fi<int>(-578409400) != 0,
            Tag = (EnumCleanerMenu)Module.fk<int>(-385760666),
            types = new List<System.Type> { }
        };
        gList.Add(group1);//清理临时文件


        // This Tag comes from Module.fj<int>(692725465), the same call that GetGroupsByCategory
        // compares against. That makes this group one that the filter's second test matches.
        var group2 = new GarbageGroup
        {
            //快速清理
            Name = Module.fk<string>(-1025883754),
            TitleName = LocService.GetString(Module.fi<string>(-1036479564)),
            Description = LocService.GetString(Module.fj<string>(-2018863516)),
            Icon = new MenuIcon { Name = Module.fj<string>(-565710642), Width = Module.fh<int>(-1370924314), Height = Module.fl<int>(-1784413407) },
            HoverIcon = new MenuIcon { Name = Module.fj<string>(-1595815919), Width = Module.fi<int>(1491018020), Height = Module.fk<int>(700805554) },
            Tag = (EnumCleanerMenu)Module.fj<int>(692725465),
            IsShowInSettings = Module.fl<int>(-525895419) != 0,
            types = new List<System.Type> { }
        };
        gList.Add(group2);//快速清理



        // Two cleaner types are attached. Icon and HoverIcon take their width and height from
        // separate calls, so the two icons need not be the same size.
        var group3 = new GarbageGroup
        {
            //系统垃圾      
            Name = Module.fh<string>(-432930943),
            TitleName = LocService.GetString(Module.fj<string>(1245998503)),
            Description = LocService.GetString(Module.fk<string>(-405654268)),
            Icon = new MenuIcon { Name = Module.fj<string>(-749720725), Width = Module.fh<int>(-1370924314), Height = Module.fl<int>(1876587770) },
            HoverIcon = new MenuIcon { Name = Module.fi<string>(700740198), Width = Module.fl<int>(-1784413407), Height = Module.fj<int>(267921929) },
            Tag = (EnumCleanerMenu)Module.fk<int>(-1187860935),
            IsShowInSettings = Module.fl<int>(1306958732) != 0,
            types = new List<System.Type> { typeof(GarbageCleaner3),typeof(RegistryCleaner) }
        };
        gList.Add(group3);//系统垃圾


        // IsShowInSettings reuses Module.fk<int>(-1187860935), the call that also sets the
        // previous group's Tag.
        var group4 = new GarbageGroup
        {
            //电脑残留     
            Name = Module.fk<string>(1249843854),
            TitleName = LocService.GetString(Module.fh<string>(-567739361)),
            Description = LocService.GetString(Module.fh<string>(-374977774)),
            Icon = new MenuIcon { Name = Module.fi<string>(1969622592), Width = Module.fl<int>(-1784413407), Height = Module.fj<int>(470859802) },
            HoverIcon = new MenuIcon { Name = Module.fh<string>(-1896505818), Width = Module.fj<int>(470859802), Height = Module.fl<int>(-1784413407) },
            Tag = (EnumCleanerMenu)Module.fh<int>(-407947665),
            IsShowInSettings = Module.fk<int>(-1187860935) != 0,
            types = new List<System.Type> { typeof(SystemCacheCleaner), typeof(GarbageCleaner5), typeof(GarbageCleaner),typeof(DirectoryCleaner),typeof(GarbageCleaner4) }
        };
        gList.Add(group4);//电脑残留



        // Icon.Name uses the same call and argument as Name, Module.fh<string>(1974718501).
        var group5 = new GarbageGroup
        {
            //用户隐私    
            Name = Module.fh<string>(1974718501),
            TitleName = LocService.GetString(Module.fl<string>(-1976245479)),
            Description = LocService.GetString(Module.fj<string>(1862520078)),
            Icon = new MenuIcon { Name = Module.fh<string>(1974718501), Width = Module.fi<int>(1491018020), Height = Module.fl<int>(-866418883) },
            HoverIcon = new MenuIcon { Name = Module.fh<string>(-1472762841), Width = Module.fk<int>(700805554), Height = Module.fh<int>(1711598506) },
            Tag = (EnumCleanerMenu)Module.fj<int>(1969576212),
            IsShowInSettings = Module.fl<int>(1306958732) != 0,
            types = new List<System.Type> { typeof(SystemCacheCleaner2), typeof(ExplorerCleaner) }
        };
        gList.Add(group5);//用户隐私



        // Only TempDirectoryCleaner is attached. Icon.Name again uses the same call as Name.
        var group6 = new GarbageGroup
        {
            //系统补丁
            Name = Module.fj<string>(1135943641),
            TitleName = LocService.GetString(Module.fj<string>(-1163304427)),
            Description = LocService.GetString(Module.fl<string>(321099173)),
            Icon = new MenuIcon { Name = Module.fj<string>(1135943641), Width = Module.fj<int>(470859802), Height = Module.fl<int>(-1784413407) },
            HoverIcon = new MenuIcon { Name = Module.fj<string>(1678509995), Width = Module.fl<int>(-1784413407), Height = Module.fi<int>(1491018020) },
            Tag = (EnumCleanerMenu)Module.fl<int>(-915062361),
            IsShowInSettings = Module.fi<int>(1012689279) != 0,
            types = new List<System.Type> { typeof(TempDirectoryCleaner) }
        };
        gList.Add(group6);//系统补丁

        // CacheCleanerPlugin is the only attached type. The normal icon takes both width and
        // height from Module.fl<int>(-1784413407).
        var group7 = new GarbageGroup
        {
            //扩展残留
            Name = Module.fl<string>(-1566677809),
            TitleName = LocService.GetString(Module.fj<string>(1374981155)),
            Description = LocService.GetString(Module.fk<string>(-1930579191)),
            Icon = new MenuIcon { Name = Module.fh<string>(-952846892), Width = Module.fl<int>(-1784413407), Height = Module.fl<int>(-1784413407) },
            HoverIcon = new MenuIcon { Name = Module.fj<string>(1071452315), Width = Module.fh<int>(-1370924314), Height = Module.fj<int>(470859802) },
            Tag = (EnumCleanerMenu)Module.fl<int>(-720478890),
            IsShowInSettings = Module.fh<int>(-542756083) != 0,
            types = new List<System.Type> { typeof(CacheCleanerPlugin) }
        };
        gList.Add(group7);//扩展残留


        // Two types are attached. The hover icon takes both of its dimensions from one call,
        // Module.fk<int>(700805554).
        var group8 = new GarbageGroup
        {
            //注册表残留
            Name = Module.fj<string>(-1227795753),
            TitleName = LocService.GetString(Module.fh<string>(-1357272146)),
            Description = LocService.GetString(Module.fh<string>(-696313134)),
            Icon = new MenuIcon { Name = Module.fl<string>(376022004), Width = Module.fh<int>(-1370924314), Height = Module.fl<int>(-1784413407) },
            HoverIcon = new MenuIcon { Name = Module.fk<string>(-666800666), Width = Module.fk<int>(700805554), Height = Module.fk<int>(700805554) },
            Tag = (EnumCleanerMenu)Module.fk<int>(-1323092612),
            IsShowInSettings = Module.fl<int>(1306958732) != 0,
            types = new List<System.Type> { typeof(CacheCleaner), typeof(SpecialFolderCleaner) }
        };
        gList.Add(group8);//注册表残留

        // This group has the largest types list, with six cleaner classes kept in the order
        // written.
        var group9 = new GarbageGroup
        {
            //应用残留
            Name = Module.fk<string>(419765554),
            TitleName = LocService.GetString(Module.fh<string>(1993620581)),
            Description = LocService.GetString(Module.fj<string>(-241885612)),
            Icon = new MenuIcon { Name = Module.fj<string>(1475572122), Width = Module.fk<int>(700805554), Height = Module.fk<int>(700805554) },
            HoverIcon = new MenuIcon { Name = Module.fh<string>(1858812163), Width = Module.fl<int>(-1784413407), Height = Module.fh<int>(-1370924314) },
            Tag = (EnumCleanerMenu)Module.fh<int>(1806940192),
            IsShowInSettings = Module.fl<int>(1306958732) != 0,
            types = new List<System.Type> { typeof(TempCleaner), typeof(BrowserCacheCleaner), typeof(CacheCleaner2), typeof(DownloadCleaner), typeof(LogFileCleaner), typeof(ThumbnailCleaner) }
        };
        gList.Add(group9);//应用残留
        // No sorting or deduplication happens, so each group's position is set only by the order
        // of the Add calls above.
        return gList;
    }
    #endregion


    #region --> 卸载管理 


    /// <summary>
    /// Builds the two uninstall-management entries. The list is typed as IGroup so it can hold both
    /// an UninstallerGroup and a CleanerMenuGroup. Neither entry sets types or IsShowInSettings
    /// here.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<IGroup> GetUninstallerGroups()
    {
        var gList = new List<IGroup>();


        // Icon.Name uses the same call as Name, Module.fi<string>(-1242548885).
        var group1 = new UninstallerGroup
        {
            //卸载与清理
            Name = Module.fi<string>(-1242548885),
            TitleName = LocService.GetString(Module.fi<string>(-1564765170)),
            Description = LocService.GetString(Module.fj<string>(-1734262466)),
            Icon = new MenuIcon { Name = Module.fi<string>(-1242548885), Width = Module.fl<int>(1876587770), Height = Module.fk<int>(2015881663) },
            HoverIcon = new MenuIcon { Name = Module.fl<string>(1030388851), Width = Module.fi<int>(796628585), Height = Module.fj<int>(267921929) },
            Tag = (EnumCleanerMenu)Module.fk<int>(285766404)
        };
        gList.Add(group1);//卸载管理


        // This entry is a CleanerMenuGroup rather than an UninstallerGroup. It still goes into the
        // same list, which GetGroupsByCategory returns unfiltered under the second key.
        var group2 = new CleanerMenuGroup
        {
            //驱动管理 
            Name = Module.fj<string>(-42072078),
            TitleName = LocService.GetString(Module.fl<string>(346207026)),
            Description = LocService.GetString(Module.fj<string>(-2008031221)),
            Icon = new MenuIcon { Name = Module.fl<string>(565898350), Width = Module.fj<int>(470859802), Height = Module.fi<int>(1491018020) },
            HoverIcon = new MenuIcon { Name = Module.fk<string>(1375758575), Width = Module.fi<int>(1491018020), Height = Module.fi<int>(1491018020) },
            Tag = (EnumCleanerMenu)Module.fi<int>(89755428)
        };
        gList.Add(group2);//驱动管理

        return gList;
    }



    /// <summary>
    /// 第三方软件卸载
    /// </summary>
    /// <returns></returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public MainMenuItem GetMainMenuItem()
    {
        // Returns a single item rather than a list. Unlike the groups, it sets no Description or
        // Tag, only a name, a localized title and two icons.
        var group1 = new MainMenuItem
        {
            Name = Module.fj<string>(-649129758),
            TitleName = LocService.GetString(Module.fk<string>(-1548176550)),
            Icon = new MenuIcon { Name = Module.fi<string>(-1574756543), Width = Module.fh<int>(-1370924314), Height = Module.fh<int>(-1370924314) },
            HoverIcon = new MenuIcon { Name = Module.fi<string>(806895789), Width = Module.fk<int>(700805554), Height = Module.fj<int>(470859802) }
        };
        return group1;
    }
    #endregion

    #region --> 专业清理扫描

    /// <summary>
    /// Maps each category heading to a group list, giving three entries: the filtered garbage
    /// groups, the full uninstall list and the file group list. Every call rebuilds all of these
    /// through the other builder methods.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Dictionary<string, List<IGroup>> GetGroupsByCategory()
    {
        // The collection initializer calls Dictionary.Add for each entry, so the three keys must
        // be distinct and non-null, and an equal pair throws ArgumentException. The first two keys
        // come through LocService, while the third is used as Module.fk returns it. In the Where
        // filter, a garbage group is kept only if its Tag is the enum's zero value or equals
        // Module.fj<int>(692725465), the value that also sets the quick-clean group's Tag. Every
        // other garbage group is left out of this category.
        var letterGroups = new Dictionary<string, List<IGroup>>
{
    {
        LocService.GetString(Module.fi<string>(484679504)),
        GetGarbageGroups().Where(b => b.Tag == 0 || b.Tag == (EnumCleanerMenu)Module.fj<int>(692725465)).ToList()
    },
    {
        LocService.GetString(Module.fj<string>(-1117740891)),
        GetUninstallerGroups()
    },
    {
          Module.fk<string>(-1105159369),  
        GetFileAndFolderGroup()
    }
};

        return letterGroups;
    }

    #endregion

    #region --> 文件分类

    /// <summary>
    /// This private helper is called by GetGroupsByCategory. It wraps a single DuplicateFileGroup
    /// in a list so that the result matches the List&lt;IGroup&gt; value type used by the other
    /// categories.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private List<IGroup> GetFileAndFolderGroup()
    {
        var groups = new List<IGroup>();
        /* 重复文件（DuplicateGroup） */
        groups.Add(new DuplicateFileGroup
        {
            Tag = (EnumCleanerMenu)Module.fh<int>(-1505732732),
            Name = Module.fh<string>(-28505689),
            TitleName = LocService.GetString(Module.fk<string>(1352439022)),
            Description = LocService.GetString(Module.fj<string>(997497094)),
            Icon = new MenuIcon { Name = Module.fi<string>(1753561898), Width = Module.fk<int>(700805554), Height = Module.fi<int>(1491018020) },
            HoverIcon = new MenuIcon { Name = Module.fj<string>(-2028327411), Width = Module.fh<int>(-1370924314), Height = Module.fk<int>(700805554) }
        });
        return groups;
    }
    #endregion

    #region --> 推荐组

    /// <summary>
    /// Builds two recommendation entries, each with one RecommendedApp holding one
    /// RecommendedCategory. As elsewhere, each flag is an int compared with zero.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<RecommendedGroup> GetRecommendedGroups()
    {
        var recommendedGroup = new List<RecommendedGroup>();


        // The category Name uses the same call as this group's Name,
        // Module.fl<string>(-552958998). Only this group sets IsApplyForSmartScan, and the second
        // group leaves it at its default.
        recommendedGroup.Add(new RecommendedGroup
        {
            Name = Module.fl<string>(-552958998),
            IsApplyForSmartScan = Module.fl<int>(1306958732) != 0,
            IsApplyForAllSubItems = Module.fk<int>(-1187860935) != 0,
            recommendedApps = new List<RecommendedApp> {
new RecommendedApp {
// This app-level IsApplyForAllSubItems is separate from the group-level flag above and comes from
// a different call.
IsApplyForAllSubItems=Module.fk<int>(-385760666) != 0,
recommendedCategories=new List<RecommendedCategory> { new RecommendedCategory{ Name = Module.fl<string>(-552958998) } } } }
        });
        // Name uses Module.fk<string>(1249843854), the same call that names the fourth garbage
        // group.
        recommendedGroup.Add(new RecommendedGroup
        {
            Name = Module.fk<string>(1249843854),
            IsApplyForAllSubItems = Module.fi<int>(1012689279) != 0,
            recommendedApps = new List<RecommendedApp> {
                new RecommendedApp {
                    IsApplyForAllSubItems=Module.fh<int>(150603730) != 0,
                    recommendedCategories=new List<RecommendedCategory>{
                        new RecommendedCategory { Name = Module.fl<string>(-1980952604) } } } }
        });
        // The returned list holds the two groups in the order they were added.
        return recommendedGroup;
    }

    #endregion

}
