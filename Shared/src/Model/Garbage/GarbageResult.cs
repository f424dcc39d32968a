/*
 * Holds the files found by a garbage pass, a per-percent value and a progress bar, tagged with the
 * mode of that pass.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Shared.Model.Garbage
{
    public class GarbageResult
    {
        public GarbageResult(GaldeVexMode JMode)
        {
            this.JMode = JMode;
        }
        public List<GarbageFile> garbageItems;

        public double countOnePercent;

        public ProgressBar progressBar;

        GaldeVexMode JMode;

        /// <summary>
        /// Both flags read the mode fixed at construction.
        /// </summary>
        public bool IsAnalizeMode => JMode.Equals(GaldeVexMode.Analize);
        public bool IsClearingMode => JMode.Equals(GaldeVexMode.Clearing);
    }
}
