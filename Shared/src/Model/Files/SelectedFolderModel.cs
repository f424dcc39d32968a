namespace Shared.Model.Files
{
    /// <summary>
    /// A folder the user added to the duplicate search; only selected folders are searched.
    /// </summary>
    public class SelectedFolderModel : BaseViewModel
    {
        private bool _isSelected = true;

        public SelectedFolderModel(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }
    }
}
