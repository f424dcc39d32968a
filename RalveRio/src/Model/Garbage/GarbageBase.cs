/*
 * Holds the shared state of one node in a tree of cleanable items: a display name and icons, a
 * tag, a byte size, a tri-state check mark, and links to a parent and children. Derived nodes
 * replace the size, the counts and the child list with values computed from their own items, so
 * the stored fields here serve only leaves and nodes that don't override them. In this class,
 * change events are raised only for the check mark, the checked count and, on request, the size.
 */
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveRio.Model.Garbage
{
    public class GarbageBase : INotifyPropertyChanged
    {
        ///<summary>
        /// null = partly checked, true = checked (the default, as in the PC cleaner), false = unchecked
        /// </summary>
        private bool? _IsChecked = true;
        private string _Name = string.Empty;
        private string _TitleName = string.Empty;
        private string _Description = string.Empty;
        private MenuIcon _Icon = new MenuIcon();
        private MenuIcon _HoverIcon = new MenuIcon();
        private EnumCleanerMenu _Tag;
        private long _TotalSize;
        public string Name { get => _Name; set => _Name = value; }
        public string TitleName { get => _TitleName; set => _TitleName = value; }
        public string Description { get => _Description; set => _Description = value; }

        public virtual MenuIcon Icon
        {
            get
            {
                return _Icon;
            }

            set
            {
                _Icon = value;
            }
        }

        public MenuIcon HoverIcon
        {
            get
            {
                return _HoverIcon;
            }

            set
            {
                _HoverIcon = value;
            }
        }
        public EnumCleanerMenu Tag
        {
            get
            {
                return _Tag;
            }

            set
            {
                _Tag = value;
            }
        }
        /// <summary>
        /// Setting this raises no change event, and the stored value is returned only where a
        /// derived type does not override the getter.
        /// </summary>
        public virtual long TotalSize
        {
            get
            {
                return _TotalSize;
            }

            set
            {
                _TotalSize = value;
            }
        }


        /// <summary>
        /// Both counts are get-only auto-properties with no setter, so they stay 0 unless a derived
        /// type overrides them.
        /// </summary>
        public virtual long CountIsCheckedOrNullItems { get; }

        public virtual long CountItems { get; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateTotalSize()
        {
            OnPropertyChanged("TotalSize");
        }
        public bool? IsChecked
        {
            get { return _IsChecked; } [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this._IsChecked = value;
                // CountIsCheckedOrNullItems is announced too because that count depends on check
                // marks.
                OnPropertyChanged("IsChecked");
                OnPropertyChanged("CountIsCheckedOrNullItems");
            }
        }

        private GarbageBase _Parent;

        public virtual GarbageBase Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }
        private List<GarbageBase> _Child;

        public virtual List<GarbageBase> GetChild
        {
            get
            {
                return _Child;
            }

            set
            {
                _Child = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 확인되거나 null인 경우
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCheckedOrNull()
        {
            return IsChecked == true || IsChecked == null;
        }
        /// <summary>
        /// 확인 되지 않거나 null인 경우
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsUnCheckedOrNull()
        {
            // A partly checked node (null) satisfies both this and IsCheckedOrNull.
            return IsChecked == false || IsChecked == null;
        }
    }
}
