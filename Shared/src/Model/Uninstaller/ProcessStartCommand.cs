/*
 * Wraps an executable path and an argument string, trims them at construction, and renders them
 * either as a quoted command line or as start info run through the shell.
 */
using System;
using System.Diagnostics;

namespace Shared.Model.Uninstaller
{
    public class ProcessStartCommand
    {
        public ProcessStartCommand(string filename) : this(filename, string.Empty)
        {
        }

        public ProcessStartCommand(string filename, string args)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // Trims whitespace and then any outer double or single quotes so that ToString adds
            // the only quotes; for example " 'app.exe' " becomes app.exe.
            FileName = filename.Trim().Trim('"', '\'');
            Arguments = args.Trim();
        }

        public string Arguments { get; set; }

        public string FileName { get; set; }

        public string ToCommandLine() => ToString();

        public override string ToString()
        {
            // Empty arguments give just the quoted path, with no trailing space.
            if (!string.IsNullOrEmpty(Arguments))
                return $"\"{FileName}\" {Arguments}";
            return $"\"{FileName}\"";
        }

        public System.Diagnostics.ProcessStartInfo ToProcessStartInfo()
        {
            return new ProcessStartInfo(FileName, Arguments)
            {
                UseShellExecute = true
            };
        }
    }
}
