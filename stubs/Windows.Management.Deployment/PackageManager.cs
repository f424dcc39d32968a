// Stand-in, not the real API: WinRT's Windows.Management.Deployment cannot be referenced
// from net48 here, and the Windows package store is part of the OS. This keeps only the
// members PackageUninstaller uses, over a folder named by the appSettings key
// "PackagesFolder": each subfolder holding an AppxManifest.xml is one installed package,
// its folder name the package full name (as under WindowsApps). Name, Version and the
// Properties come from the manifest; InstalledLocation (= EffectiveLocation) is the folder,
// InstalledDate its creation time. SignatureKind is System for the Windows publisher
// ("CN=Microsoft Windows, ..."), Store when AppxSignature.p7x is present, else Developer.
// Packages are not per user (the user SID is ignored), and a folder package is never
// Disabled. Removing a package deletes its folder. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;
using Windows.Storage;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }
}

namespace Windows.Storage
{
    public class StorageFolder
    {
        public StorageFolder(string path) { Path = path; }

        public string Path { get; }

        public string DisplayName => System.IO.Path.GetFileName(Path);
    }
}

namespace Windows.ApplicationModel
{
    public enum PackageSignatureKind { None, Developer, Enterprise, Store, System }

    public struct PackageVersion
    {
        public ushort Major, Minor, Build, Revision;
    }

    public class PackageId
    {
        public string Name { get; internal set; }
        public string FullName { get; internal set; }
        public PackageVersion Version { get; internal set; }
    }

    public class PackageStatus
    {
        private readonly string _folder;

        internal PackageStatus(string folder) { _folder = folder; }

        public bool Disabled => false;

        public bool NotAvailable => !File.Exists(Path.Combine(_folder, "AppxManifest.xml"));
    }

    public class Package
    {
        internal Package(string folder)
        {
            var root = XDocument.Load(Path.Combine(folder, "AppxManifest.xml")).Root;
            var ns = root.Name.Namespace;
            var identity = root.Element(ns + "Identity");
            var properties = root.Element(ns + "Properties");
            var v = ((string)identity.Attribute("Version")).Split('.').Select(ushort.Parse).ToArray();
            Id = new PackageId
            {
                Name = (string)identity.Attribute("Name"),
                FullName = Path.GetFileName(folder),
                Version = new PackageVersion { Major = v[0], Minor = v[1], Build = v[2], Revision = v[3] }
            };
            DisplayName = (string)properties?.Element(ns + "DisplayName");
            PublisherDisplayName = (string)properties?.Element(ns + "PublisherDisplayName");
            var logo = (string)properties?.Element(ns + "Logo");
            Logo = logo == null ? null : new Uri(Path.Combine(folder, logo.Replace('\\', Path.DirectorySeparatorChar)));
            InstalledLocation = EffectiveLocation = new StorageFolder(folder);
            InstalledDate = Directory.GetCreationTime(folder);
            Status = new PackageStatus(folder);
            SignatureKind = ((string)identity.Attribute("Publisher") ?? "").StartsWith("CN=Microsoft Windows,") ? PackageSignatureKind.System
                : File.Exists(Path.Combine(folder, "AppxSignature.p7x")) ? PackageSignatureKind.Store : PackageSignatureKind.Developer;
            Type = (string)properties?.Element(ns + "Framework") == "true" ? PackageTypes.Framework
                : (string)properties?.Element(ns + "ResourcePackage") == "true" ? PackageTypes.Resource : PackageTypes.Main;
        }

        public PackageId Id { get; }
        public string DisplayName { get; }
        public string PublisherDisplayName { get; }
        public Uri Logo { get; }
        public StorageFolder InstalledLocation { get; }
        public StorageFolder EffectiveLocation { get; }
        public string InstalledPath => InstalledLocation.Path;
        public DateTimeOffset InstalledDate { get; }
        public PackageStatus Status { get; }
        public PackageSignatureKind SignatureKind { get; }
        internal PackageTypes Type { get; }
    }
}

namespace Windows.Management.Deployment
{
    [Flags]
    public enum PackageTypes : uint { None = 0, Main = 1, Framework = 2, Resource = 4 }

    public class PackageManager
    {
        private static IEnumerable<Package> All()
        {
            var folder = ConfigurationManager.AppSettings["PackagesFolder"];
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return Enumerable.Empty<Package>();
            return Directory.GetDirectories(folder).Where(d => File.Exists(Path.Combine(d, "AppxManifest.xml"))).Select(d => new Package(d));
        }

        public Package FindPackageForUser(string userSecurityId, string packageFullName) =>
            All().FirstOrDefault(p => string.Equals(p.Id.FullName, packageFullName, StringComparison.OrdinalIgnoreCase));

        public IEnumerable<Package> FindPackagesForUserWithPackageTypes(string userSecurityId, PackageTypes packageTypes) =>
            All().Where(p => (p.Type & packageTypes) != 0).ToList();

        public DeploymentOperation RemovePackageAsync(string packageFullName)
        {
            var package = FindPackageForUser(null, packageFullName);
            return new DeploymentOperation(Task.Run(() =>
                Directory.Delete(package?.InstalledPath ?? throw new ArgumentException("No package " + packageFullName), true)));
        }
    }

    /// <summary>The running removal; its Status follows the task, as the WinRT operation's does.</summary>
    public class DeploymentOperation
    {
        private readonly Task _task;

        internal DeploymentOperation(Task task) { _task = task; }

        public AsyncStatus Status => _task.IsFaulted ? AsyncStatus.Error : _task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;

        // A cancelled token ends the wait (TaskCanceledException); a folder already being deleted is not restored.
        public Task AsTask(CancellationToken cancellationToken) => _task.ContinueWith(t => t.GetAwaiter().GetResult(), cancellationToken);
    }
}
