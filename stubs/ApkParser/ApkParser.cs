// Stand-in, not the real library: ApkParser is not served by any registry here. It reads
// an APK as the zip it is: the binary AndroidManifest.xml (AXML) for <application>'s
// android:label and android:icon, and resources.arsc for the values they refer to.
// Limits: attributes are matched by name ("label", "icon"), so a manifest whose attribute
// names were stripped is not read; a reference is resolved to its plain string values in
// every configuration (the label is the first one found, normally the default); style
// ("bag") entries are not read. Icons are the .png/.webp files the icon refers to, densest
// first; when there are none (e.g. only an adaptive-icon .xml), the res/*/ic_launcher*.png
// and .webp entries are listed instead. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace ApkParser
{
    public class ApkInfo
    {
        public string Label { get; set; }
        public List<string> Icons { get; set; } = new List<string>();
    }

    public static class ApkParser
    {
        private static readonly string[] Densities = { "xxxhdpi", "xxhdpi", "xhdpi", "hdpi", "mdpi" };

        public static ApkInfo Parse(string apkPath)
        {
            using (var zip = ZipFile.OpenRead(apkPath))
            {
                var manifest = Read(zip, "AndroidManifest.xml");
                var table = Read(zip, "resources.arsc");
                if (manifest == null || U16(manifest, 0) != 0x0003)
                    throw new InvalidDataException("No binary AndroidManifest.xml in " + apkPath);

                var info = new ApkInfo();
                int pool = 0;
                for (int pos = U16(manifest, 2); pos < manifest.Length; pos += I32(manifest, pos + 4))
                {
                    if (U16(manifest, pos) == 0x0001) pool = pos;
                    if (U16(manifest, pos) != 0x0102 || Str(manifest, pool, I32(manifest, pos + 20)) != "application") continue;
                    for (int i = 0, a = pos + 16 + U16(manifest, pos + 24); i < U16(manifest, pos + 28); i++, a += U16(manifest, pos + 26))
                    {
                        string name = Str(manifest, pool, I32(manifest, a + 4));
                        // 0x01 is a resource reference; otherwise the raw value is a string index or -1.
                        var values = manifest[a + 15] == 0x01 && table != null
                            ? Resolve(table, I32(manifest, a + 16), 0)
                            : new List<string> { Str(manifest, pool, I32(manifest, a + 8)) };
                        values.RemoveAll(v => v == null);
                        if (name == "label") info.Label = values.FirstOrDefault();
                        if (name == "icon") info.Icons = values.Where(IsImage).ToList();
                    }
                    break;
                }

                if (info.Icons.Count == 0)
                    info.Icons = zip.Entries.Select(e => e.FullName)
                        .Where(n => n.StartsWith("res/") && Path.GetFileName(n).StartsWith("ic_launcher") && IsImage(n)).ToList();
                info.Icons = info.Icons.OrderBy(n => (uint)Array.FindIndex(Densities, d => n.Contains("-" + d))).ToList();
                return info;
            }
        }

        private static bool IsImage(string name) => name.EndsWith(".png") || name.EndsWith(".webp");

        private static byte[] Read(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name);
            if (entry == null) return null;
            using (var stream = entry.Open())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        // The string values of resource id in resources.arsc, one per configuration that has it.
        private static List<string> Resolve(byte[] t, int id, int depth)
        {
            var found = new List<string>();
            int pool = 0;
            for (int pos = U16(t, 2); pos < t.Length; pos += I32(t, pos + 4))
            {
                if (U16(t, pos) == 0x0001) pool = pos;
                if (U16(t, pos) != 0x0200 || I32(t, pos + 8) != (id >> 24 & 0xff)) continue;
                for (int c = pos + U16(t, pos + 2); c < pos + I32(t, pos + 4); c += I32(t, c + 4))
                {
                    int entry = U16(t, c) == 0x0201 && t[c + 8] == (id >> 16 & 0xff) ? EntryOffset(t, c, id & 0xffff) : -1;
                    if (entry < 0) continue;
                    int e = c + I32(t, c + 16) + entry, flags = U16(t, e + 2);
                    if ((flags & 0x0001) != 0) continue;
                    // A compact entry holds its value type in the flags' high byte and the data after them.
                    int v = (flags & 0x0008) != 0 ? e : e + U16(t, e);
                    if (t[v + 3] == 0x03) found.Add(Str(t, pool, I32(t, v + 4)));
                    else if (t[v + 3] == 0x01 && depth < 4) found.AddRange(Resolve(t, I32(t, v + 4), depth + 1));
                }
            }
            return found;
        }

        // Offset of entry idx from the type chunk's entriesStart, or -1 when this configuration lacks it.
        private static int EntryOffset(byte[] t, int c, int idx)
        {
            int flags = t[c + 9], count = I32(t, c + 12), start = c + U16(t, c + 2);
            if ((flags & 0x01) != 0)
            {
                for (int i = 0; i < count; i++)
                    if (U16(t, start + i * 4) == idx) return U16(t, start + i * 4 + 2) * 4;
                return -1;
            }
            if (idx >= count) return -1;
            if ((flags & 0x02) != 0) return U16(t, start + idx * 2) == 0xffff ? -1 : U16(t, start + idx * 2) * 4;
            return I32(t, start + idx * 4);
        }

        private static string Str(byte[] b, int pool, int idx)
        {
            if (idx < 0 || idx >= I32(b, pool + 8)) return null;
            int s = pool + I32(b, pool + 20) + I32(b, pool + U16(b, pool + 2) + idx * 4);
            if ((I32(b, pool + 16) & 0x100) == 0)
            {
                int n = U16(b, s);
                s += 2;
                if ((n & 0x8000) != 0) { n = (n & 0x7fff) << 16 | U16(b, s); s += 2; }
                return Encoding.Unicode.GetString(b, s, n * 2);
            }
            s += (b[s] & 0x80) != 0 ? 2 : 1;
            int len = b[s++];
            if ((len & 0x80) != 0) len = (len & 0x7f) << 8 | b[s++];
            return Encoding.UTF8.GetString(b, s, len);
        }

        private static int U16(byte[] b, int o) => BitConverter.ToUInt16(b, o);

        private static int I32(byte[] b, int o) => BitConverter.ToInt32(b, o);
    }
}
