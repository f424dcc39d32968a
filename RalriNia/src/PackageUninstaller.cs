/*
 * Lists the packaged (AppX/MSIX) apps installed for the current user and removes them through the
 * Windows PackageManager. GetInstalledApps enumerates the user's main packages, drops disabled,
 * unavailable and system-signed ones, and builds an entity for each from its AppxManifest.xml. The
 * display name and publisher are resolved through the package's resources.pri via
 * SHLoadIndirectString, and the icon comes from the manifest's VisualElements. UninstallAppAsync
 * finds the package again by full name before removing it and reports success only through the
 * onRemove callback. Failures are logged and turned into an empty list, a null entity or a silent
 * return rather than propagated.
 */
using RalriNia.Controller.Uninstaller.Base;
using RalriNia.Controller.Utilities;
using RalriNia.View.Pages.Base;
using RalriNia.Model.Uninstaller;
using Shared.Services;
using Shared.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;

public class PackageUninstaller : IInstalledAppService, IUninstallerApp
{
    private WindowsUtility _windowsUtility;
    /// <summary>
    /// Computed once in the constructor; UpdateAppIcon reads it to decide whether the manifest's
    /// tile background colour is kept.
    /// </summary>
    private WindowsUtility.EnumWindowsVersion _windowsVersion;

    public PackageUninstaller()
    {
        _windowsUtility = new WindowsUtility();
        _windowsVersion = _windowsUtility.GetWindowsVersion();
    }

    public List<InstalledAppEntity> QueryApps() => GetInstalledApps();

    public Task UninstallApp(InstalledAppEntity entity, Action<InstalledAppEntity> onRemove, CancellationToken cancellationToken) =>
        UninstallAppAsync(entity, onRemove, cancellationToken);

    /// <summary>
    /// Looks the package up by entity.FullName under the current user's SID; when it is absent the
    /// method logs and returns without calling onRemove. Cancellation ends quietly and other
    /// exceptions are only logged, so a caller tells success from failure solely by whether
    /// onRemove fired.
    /// </summary>
    public async Task UninstallAppAsync(InstalledAppEntity entity, Action<InstalledAppEntity> onRemove, CancellationToken cancellationToken)
    {
        try
        {
            var packageManager = new PackageManager();
            var userIdentity = WindowsIdentity.GetCurrent().User?.Value;
            var package = packageManager.FindPackageForUser(userIdentity, entity.FullName);

            if (package == null)
            {
                LoggerService.LogInfo($"Package {entity.DisplayName} not found, skipping.");
                return;
            }

            var removeTask = packageManager.RemovePackageAsync(entity.FullName);
            if (removeTask != null)
            {
                // Binding the token through AsTask lets cancellation abort the wait; the resulting
                // TaskCanceledException lands in the empty catch below.
                await removeTask.AsTask(cancellationToken);

                // onRemove is invoked only for a completed removal, so the caller drops the entity
                // from its list only when the package is actually gone.
                if (removeTask.Status == AsyncStatus.Completed)
                {
                    onRemove?.Invoke(entity);
                }
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, $"Failed to remove entity: {entity.DisplayName}");
        }
    }

    /// <summary>
    /// Returns entities in the order PackageManager yields packages; if AsyncHelper reports
    /// cancellation, the loop stops and the entities gathered so far are returned.
    /// </summary>
    public List<InstalledAppEntity> GetInstalledApps()
    {
        try
        {
            var packageManager = new PackageManager();
            var userIdentity = WindowsIdentity.GetCurrent().User?.Value;
            var packages = packageManager.FindPackagesForUserWithPackageTypes(userIdentity, PackageTypes.Main);

            var appEntities = new List<InstalledAppEntity>();

            foreach (var package in packages)
            {
                if (AsyncHelper.IsCancellationRequested())
                {
                    break;
                }

                // System-signed packages are filtered here and again inside
                // CreateInstalledAppEntity, so either check alone keeps them out.
                if (package.Status.Disabled
                    || package.Status.NotAvailable
                    || (package.SignatureKind == PackageSignatureKind.System))
                    continue;

                var appEntity = CreateInstalledAppEntity(package);
                if (appEntity != null)
                {
                    appEntities.Add(appEntity);
                }

            }

            return appEntities;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, nameof(GetInstalledApps));
            return new List<InstalledAppEntity>();
        }
    }

    /// <summary>
    /// Returns null when the manifest is missing or blank, when no usable display name is found, or
    /// when any step throws.
    /// </summary>
    private InstalledAppEntity CreateInstalledAppEntity(Package package)
    {
        try
        {
            var manifestContent = ReadManifestContent(package);
            if (manifestContent == null)
                return null;

            if (package.SignatureKind == PackageSignatureKind.System)
                return null;

            var appEntity = new InstalledAppEntity();

            var installedLocation = package.InstalledLocation.Path;
            // effectiveLocation stays null when it matches the install path (case-insensitively),
            // so the second resources.pri lookup only runs when the two folders differ.
            var effectiveLocation = package.EffectiveLocation.Path.Equals(installedLocation, StringComparison.OrdinalIgnoreCase) ?
                null : package.EffectiveLocation.Path;

            var manifestXmlDoc = new XmlDocument();
            manifestXmlDoc.LoadXml(manifestContent);

            var namespaceManager = new XmlNamespaceManager(manifestXmlDoc.NameTable);
            // Binding "ns" to the root element's own namespace lets the XPath queries below work
            // whatever manifest schema the package declares.
            namespaceManager.AddNamespace("ns", manifestXmlDoc.DocumentElement.NamespaceURI);
            namespaceManager.AddNamespace("uap", "http://schemas.microsoft.com/appx/manifest/uap/windows10");

            var propertiesNode = manifestXmlDoc.DocumentElement.SelectSingleNode("ns:Properties", namespaceManager);
            var displayNameResource = propertiesNode.SelectSingleNode("ns:DisplayName", namespaceManager)?.InnerText;
            var displayName = GetResourceValue(displayNameResource, installedLocation, package.Id.Name);

            // Tries the installed folder's resources.pri first and falls back to the effective
            // location's only when the first lookup yields null.
            string GetResourceValue(string resource, string location, string packageName)
            {
                return GetResourcesFromPriFile(location, packageName, resource)
                       ?? (effectiveLocation != null ? GetResourcesFromPriFile(effectiveLocation, packageName, resource) : null);
            }

            // Precedence is package.DisplayName, then the PRI-resolved string, then the raw
            // manifest text, then the folder's display name, skipping empty values and unresolved
            // "ms-resource:" references; e.g. "ms-resource:AppName" from the package plus
            // "Calculator" from the PRI gives "Calculator".
            appEntity.DisplayName = GetFirstString(package.DisplayName, displayName, displayNameResource) ?? package.InstalledLocation.DisplayName;

            if (string.IsNullOrEmpty(appEntity.DisplayName))
                return null;

            PageScaning.UpdateGroupName(appEntity.DisplayName);
            UpdateAppIcon(manifestXmlDoc, namespaceManager, package, appEntity);

            // Uses a default icon bundled in the assembly's resources whenever UpdateAppIcon left
            // no existing file in IconPath.
            appEntity.Icon = File.Exists(appEntity.IconPath)
                ? new DrawingUtility().CreateBitmap(appEntity.IconPath)
                : new DrawingUtility().CreateBitmap($"pack://application:,,,/{AssemblyUtility.AssemblyName};component/Icons/DefaultApp.png");

            var publisherResource = propertiesNode.SelectSingleNode("ns:PublisherDisplayName", namespaceManager)?.InnerText;
            var publisherDisplayName = GetResourceValue(publisherResource, installedLocation, package.Id.Name);
            appEntity.FullName = package.Id.FullName;
            // PRI-resolved publisher wins over the package's own value, with "Unknown Publisher"
            // when neither is usable.
            appEntity.Publisher = GetFirstString(publisherDisplayName, package.PublisherDisplayName) ?? "Unknown Publisher";
            appEntity.InstallationDate = package.InstalledDate.LocalDateTime;
            appEntity.Version = GetPackageVersionString(package.Id.Version);
            appEntity.UninstallerKind = UninstallerType.Windows;

            return appEntity;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, nameof(CreateInstalledAppEntity));
            return null;
        }
    }

    private string GetPackageVersionString(PackageVersion version)
    {
        try
        {
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }
        catch (Exception) { return "0.0.0.0"; }
    }

    /// <summary>
    /// Returns the first value that is non-empty and not an unresolved "ms-resource:" reference, or
    /// null when none qualifies.
    /// </summary>
    private string GetFirstString(params string[] values) => values.FirstOrDefault(value => !string.IsNullOrEmpty(value) && !value.StartsWith("ms-resource:"));

    private string ReadManifestContent(Package package)
    {
        try
        {
            // The manifest is read from the install folder only; a missing or whitespace-only file
            // counts as no manifest, which makes CreateInstalledAppEntity skip the package.
            string manifestPath = Path.Combine(package.InstalledLocation.Path, "AppxManifest.xml");
            if (File.Exists(manifestPath) == false) return null;

            var manifestContent = File.ReadAllText(manifestPath);
            return string.IsNullOrWhiteSpace(manifestContent) ? null : manifestContent;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, nameof(ReadManifestContent));
            return null;
        }
    }

    /// <summary>
    /// Picks the icon in order: the Square44x44Logo path as written, then scale-qualified variants
    /// named by uap VisualElements Scale attributes, then package.Logo. Any exception is swallowed,
    /// leaving IconPath as it was.
    /// </summary>
    private void UpdateAppIcon(XmlDocument xmlDoc, XmlNamespaceManager namespaceManager, Package package, InstalledAppEntity appEntity)
    {
        try
        {
            var visualElement = xmlDoc.SelectSingleNode("//ns:VisualElements | //uap:VisualElements", namespaceManager);
            if (visualElement != null)
            {
                var backgroundColor = visualElement.Attributes["BackgroundColor"]?.Value ?? "transparent";
                // Only on Windows 10 is the manifest colour kept, with "transparent" mapped to
                // fully transparent ARGB; every other version gets transparent.
                if (_windowsVersion == WindowsUtility.EnumWindowsVersion.Windows10)
                {
                    appEntity.IconBgColor = backgroundColor == "transparent" ? "#00000000" : backgroundColor;
                }
                else
                {
                    appEntity.IconBgColor = "#00000000";
                }

                var appIconPath = visualElement.Attributes["Square44x44Logo"]?.Value;
                if (!string.IsNullOrEmpty(appIconPath))
                {
                    string logoPath = Path.Combine(package.InstalledPath, appIconPath);
                    if (File.Exists(logoPath))
                    {
                        appEntity.IconPath = logoPath;
                        // Returning here skips both the scale search and the package.Logo
                        // fallback.
                        return;
                    }


                    var visualElements = xmlDoc.SelectNodes("//uap:VisualElements", namespaceManager);
                    if (visualElements != null)
                    {
                        foreach (XmlNode element in visualElements)
                        {
                            string scaleValue = element.Attributes["Scale"]?.Value ?? string.Empty;
                            if (!string.IsNullOrEmpty(scaleValue))
                            {
                                // ChangeExtension swaps ".png" for the scale suffix, e.g.
                                // "Assets\Logo.png" with Scale "200" becomes
                                // "Assets\Logo.scale-200.png".
                                logoPath = Path.Combine(package.InstalledPath, Path.ChangeExtension(appIconPath, $".scale-{scaleValue}.png"));
                                if (File.Exists(logoPath))
                                {
                                    appEntity.IconPath = logoPath;
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when no VisualElements node exists, it has no logo attribute, or none of the
            // candidate files exists.
            appEntity.IconPath = package.Logo.LocalPath;
        }
        catch (Exception)
        {
        }
    }

    private string GetResourcesFromPriFile(string packageLocation, string packageName, string path)
    {
        try
        {
            if (Uri.TryCreate(path, UriKind.Absolute, out var resourceUri) == false) return path;
            var priFilePath = Path.Combine(packageLocation, "resources.pri");
            string query = $"ms-resource://{packageName}/Resources/{resourceUri.Segments.Last()}";
            var resource = ShellResourceLoader.LoadString(priFilePath, query)?.Trim();
            if (string.IsNullOrEmpty(resource) == false) return resource;

            var skipFirstSegment = string.Concat(resourceUri.Segments.Skip(1));
            query = $"ms-resource://{packageName}/{skipFirstSegment}";
            resource = ShellResourceLoader.LoadString(priFilePath, query)?.Trim();
            if (string.IsNullOrEmpty(resource) == false) return resource;

            resource = ShellResourceLoader.LoadString(priFilePath, path)?.Trim();
            if (string.IsNullOrEmpty(resource) == false) return resource;

            return null;
        }
        catch (Exception) { return "Unknown Name"; }
    }

    /// <summary>
    /// Wraps SHLoadIndirectString, which resolves a "@{pri file? resource}" indirect string to its
    /// text.
    /// </summary>
    private static class ShellResourceLoader
    {
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", EntryPoint = "SHLoadIndirectString", BestFitMapping = false, CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, ThrowOnUnmappableChar = true)]
        private static extern int SHLoadIndirectString(string source, System.Text.StringBuilder outBuffer, int outBufferLength, System.IntPtr reserved);

        internal static string LoadString(string priFilePath, string resourceQuery)
        {
            try
            {
                var resourcePath = string.Concat("@{", priFilePath, "? ", resourceQuery, "}");
                var buffer = new System.Text.StringBuilder(256);
                // The HRESULT is not checked; an empty buffer means nothing was resolved, and
                // callers treat an empty string as a miss.
                SHLoadIndirectString(resourcePath, buffer, buffer.Capacity, System.IntPtr.Zero);
                return buffer.ToString();
            }
            catch (Exception) { return "Unknown Name"; }
        }
    }
}
