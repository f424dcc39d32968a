/*
 * Runs a cleaner's search as soon as the page loads and shows the category and item being scanned
 * as the cleaner reports them. When the search finishes, the page replaces itself with the results
 * page for the found GarbageGroup. The Stop button cancels the token handed to the search; what
 * the search does on cancellation is up to the cleaner.
 */
using LottieSharp.WPF;
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Model.Garbage;
using RalveRio.Services;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Application = System.Windows.Application;
using RalveRio.Controller.Cleaners;

namespace RalveRio.View.Pages.Garbage
{
    /// <summary>
    /// Логика взаимодействия для Scaning.xaml
    /// </summary>
    public partial class PageScaning : Page
    {
        /// <summary>
        /// There is one source per page instance, so a stop applies only to the search this page
        /// started.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;

        BaseCleaner baseCleaner;
        JDevice jDevice;
        public PageScaning(JDevice jDevice, BaseCleaner baseCleaner)
        {
            InitializeComponent();

            this.baseCleaner = baseCleaner;
            this.jDevice = jDevice;
            cancellationTokenSource = new();


            this.Loaded += PageGarbageScaning_Loaded;
            this.Unloaded += PageScanning_Unloaded;
        }

        private void PageScanning_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching keeps the cleaner's event lists from holding this page and updating it
            // after it leaves.
            baseCleaner.CategoryChanged -= OnCategoryChanged;
            baseCleaner.CurrentItemChanged -= OnCurrentItemChanged;
            LottieAnimation.StopAnimation();
        }

        void OnCategoryChanged(object? sender, string categoryName)
        {
            tbNameCategoryScanning.Text = categoryName;
        }
        void OnCurrentItemChanged(object? sender, string itemName)
        {
            tbScanningPath.Text = itemName;
        }
        async private void PageGarbageScaning_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Subscribing before the search starts lets the first reported category and item
                // reach the text blocks.
                baseCleaner.CategoryChanged += OnCategoryChanged;
                baseCleaner.CurrentItemChanged += OnCurrentItemChanged;

                GarbageGroup garbageGroup = await baseCleaner.RunSearch(cancellationTokenSource.Token);
                // NavigationService is null when the page is not hosted in a navigator, and then
                // the results page is not shown.
                NavigationService?.Navigate(new PageScanningResults(garbageGroup, baseCleaner));
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            cancellationTokenSource.Cancel();
        }
    }
}
