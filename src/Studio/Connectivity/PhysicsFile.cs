/*
 * Base record for a physics file: name, lower-cased name, path and type. A ReadOnly flag makes the
 * name and path setters ignore writes. CopyInto copies every field directly and so bypasses that
 * flag.
 */
using Studio.Common;

namespace Studio.Connectivity
{
    public class PhysicsFile : ICopier<PhysicsFile>
    {
        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set
            {
                if (ReadOnly)
                {
                    return;
                }
                _fileName = value;
                // The lower-case copy is refreshed on each accepted set; a null name throws here.
                _fileNameLower = _fileName.ToLower();
            }
        }

        private string _fileNameLower;
        public string FileNameLower => _fileNameLower;

        private string _filePath;
        public string FilePath
        {
            get => _filePath;
            set
            {
                if (ReadOnly)
                {
                    return;
                }
                _filePath = value;
            }
        }

        /// <summary>
        /// Protected and with no public setter, so only subclasses or CopyInto change the type.
        /// </summary>
        protected PhysicsType _fileType;
        public PhysicsType FileType => _fileType;

        public bool ReadOnly;

        public bool CopyInto(PhysicsFile destination)
        {
            // A null destination returns false; otherwise the fields are assigned directly, so a
            // read-only destination is still overwritten.
            if (destination == null)
            {
                return false;
            }

            destination._fileName = _fileName;
            destination._fileNameLower = _fileNameLower;
            destination._filePath = _filePath;
            destination._fileType = _fileType;
            destination.ReadOnly = ReadOnly;

            return true;
        }
    }
}
