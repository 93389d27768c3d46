// Stand-in for the device runtime's Microsoft.SPOT.IO.VolumeInfo: the volume "SD" is the folder SD
// in the working directory, and its sizes are those of the drive that folder is on.
using System.IO;

namespace Microsoft.SPOT.IO
{
    public class VolumeInfo
    {
        public VolumeInfo(string name)
        {
            RootDirectory = Path.GetFullPath(name);
        }

        public string RootDirectory { get; private set; }

        public long TotalSize
        {
            get { return new DriveInfo(RootDirectory).TotalSize; }
        }

        public long TotalFreeSpace
        {
            get { return new DriveInfo(RootDirectory).TotalFreeSpace; }
        }
    }
}
