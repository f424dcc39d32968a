/*
 * Describes one file or directory found for cleaning, with its path and permission text; as a leaf
 * it keeps the stored size and check mark of the base type.
 */
using System.Runtime.CompilerServices;

namespace RalveRio.Model.Garbage
{
    public class GarbageFile : GarbageBase
    {
        private string _Path;
        private bool _IsDirectory;
        private string _Permissions;

        public string Path
        {
            get
            {
                return _Path;
            }

            set
            {
                _Path = value;
            }
        }

        public bool IsDirectory
        {
            get
            {
                return _IsDirectory;
            }

            set
            {
                _IsDirectory = value;
            }
        }

        public string Permissions
        {
            get
            {
                return _Permissions;
            }

            set
            {
                _Permissions = value;
            }
        }

        public override long CountIsCheckedOrNullItems
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Always 1 whatever the check mark, so any filtering by check state has to be done
                // by the code that adds these counts up.
                return 1;
            }
        }
    }
}
